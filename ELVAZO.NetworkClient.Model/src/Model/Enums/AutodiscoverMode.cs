namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Discovery-Modus der Konfiguration (wird per XML gespeichert).
    /// </summary>
    public enum AutodiscoverMode
    {
        None
    }
}
