namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Schriftart eines Feldes.
    /// </summary>
    public enum FieldFontType
    {
        Monospaced,
        Proportional
    }
}
