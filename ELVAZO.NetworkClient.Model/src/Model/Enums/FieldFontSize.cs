namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Schriftschnitt eines Feldes.
    /// </summary>
    public enum FieldFontSize
    {
        Normal,
        Bold,
        Italics
    }
}
