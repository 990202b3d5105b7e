namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Fenster schliessen bzw. Programm beenden (FKT EXIT, beim Herunterfahren EXSD).
    /// </summary>
    public class ExitAction : ScreenAction
    {
        public bool SystemIsShuttingdown { get; set; }
    }
}
