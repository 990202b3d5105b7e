namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Model-Repräsentation einer Funktion, die ein externes Programm startet.
    /// </summary>
    public class ScreenFunctionExternalApp : ScreenFunction
    {
        /// <summary>
        /// Kommandozeile
        /// </summary>
        public string CommandLine { get; set; }
    }
}
