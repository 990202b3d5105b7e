namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Anzeigeart eines Feldes (FLD: B, P, R, N, O).
    /// </summary>
    public enum FieldDisplayMode
    {
        Display,
        Writeable,
        Writeonly
    }
}
