namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt Parameter für den Dateidownload bei denen der nicht im Cache vorliegt zur Verfügung.
    /// </summary>
    public class FileDownloadParameter
    {
        /// <summary>
        /// Programmname.
        /// </summary>
        public string ProgrammName { get; set; }
        /// <summary>
        /// Listenvariante.
        /// </summary>
        public string Listenvariante { get; set; }
        /// <summary>
        /// Zieldatei.
        /// </summary>
        public string Zieldatei { get; set; }
    }
}
