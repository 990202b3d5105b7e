namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Befehl im Client ausführen.
    /// </summary>
    public class ExecuteCommandAction : ScreenAction
    {
        public string Command { get; set; }
    }
}
