/*
 * Holds five string settings of an archive request (archive, description, document class, fields,
 * condition), each null until assigned.
 */
namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Vom Server angeforderter Archivzugriff (ARC-Telegramm).
    /// </summary>
    public class ArchiveRequest
    {
        public string Archive { get; set; }
        public string Description { get; set; }
        public string DocumentClass { get; set; }
        public string Fields { get; set; }
        public string Condition { get; set; }
    }
}
