namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Direktbearbeitung eines Feldes (SRI, danach erneut).
    /// </summary>
    public class DirectEditAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
