using System.Collections.Generic;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Die Sätze einer Sektion der Import-Datei.
    /// </summary>
    internal class SourceContent
    {
        public SourceContent (string name)
        {
            Name = name;
            Records = new List<SourceRecord> ();
        }

        public string Name { get; private set; }

        public List<SourceRecord> Records { get; private set; }

        public void AddRecord (SourceRecord record)
        {
            Records.Add (record);
        }
    }
}
