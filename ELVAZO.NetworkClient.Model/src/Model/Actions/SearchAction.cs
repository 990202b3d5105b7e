namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Suche zu einem Feld (SRC).
    /// </summary>
    public class SearchAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
