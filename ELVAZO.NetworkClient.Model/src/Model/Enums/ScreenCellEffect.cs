namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Effekt einer Zelle (RCO: B, I, S).
    /// </summary>
    public enum ScreenCellEffect
    {
        None,
        Blink,
        Inverse,
        Show
    }
}
