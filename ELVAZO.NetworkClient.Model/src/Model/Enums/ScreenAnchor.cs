namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Verankerung eines fenstergrossen Elements.
    /// </summary>
    public enum ScreenAnchor
    {
        TopLeft,
        Right,
        Bottom
    }
}
