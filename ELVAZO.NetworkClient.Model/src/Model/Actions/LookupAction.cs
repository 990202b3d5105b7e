namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Nachschlagen zu einem Feld (SRI).
    /// </summary>
    public class LookupAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
