namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Funktionstaste (FKT bzw. ADP mit dem Funktionsnamen).
    /// </summary>
    public class FunctionAction : ScreenAction
    {
        public ScreenFunction ChosenFunction { get; set; }
    }
}
