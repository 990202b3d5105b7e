namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Angaben zum Log für den Logserver: Bibliothek (Data) und Benutzer der Anmeldung.
    /// </summary>
    internal class UploadInfo
    {
        public string Data { get; set; }
        public string User { get; set; }
    }
}
