namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Hilfe zum Designer (nur im Client).
    /// </summary>
    public class CanvasHelpAction : ScreenAction
    {
        public ScreenCanvas ScreenCanvas { get; set; }
    }
}
