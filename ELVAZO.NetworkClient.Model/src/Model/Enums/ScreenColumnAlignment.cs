namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Ausrichtung einer Containerspalte.
    /// </summary>
    public enum ScreenColumnAlignment
    {
        Left,
        Center,
        Right
    }
}
