using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt Informationen zu einer Maske bereit.
    /// </summary>
    public class MaskFile
    {
        /// <summary>
        /// Name des aufrufenden Programms.
        /// </summary>
        public string ProgramName { get; set; }
        /// <summary>
        /// Name der Maske.
        /// </summary>
        public string MaskName { get; set; }
        /// <summary>
        /// Feldwerte in der Maske.
        /// </summary>
        public Dictionary<string,string> FieldData { get; set; }

        public MaskFile()
        {
            FieldData = new Dictionary<string, string>();
        }
    }

}
