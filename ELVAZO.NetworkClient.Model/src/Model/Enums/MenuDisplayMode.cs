namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Anzeigeart des Menüs, wird als Int16 gespeichert.
    /// </summary>
    public enum MenuDisplayMode : short
    {
        Normal = 0
    }
}
