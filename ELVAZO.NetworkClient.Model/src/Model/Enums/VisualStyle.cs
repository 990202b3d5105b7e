namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Darstellungsstil, wird per Name gespeichert. Zurzeit nur Default.
    /// </summary>
    public enum VisualStyle
    {
        Default
    }
}
