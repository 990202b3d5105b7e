using System.Collections.Generic;
using System.Data;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Ein Satz der Import-Datei: Feldwerte nach Feldname, bei Kopfsätzen die Positionen als SubRecords.
    /// </summary>
    internal class SourceRecord
    {
        public SourceRecord (string name)
        {
            Name = name;
            SubRecords = new List<SourceRecord> ();
            Fields = new Dictionary<string, string> ();
        }

        public string Name { get; private set; }

        public ElvazoPlusLayoutRecordType Type { get; set; }

        public List<SourceRecord> SubRecords { get; private set; }

        public Dictionary<string, string> Fields { get; private set; }

        public void AddField (string name, string value)
        {
            Fields[name] = value;
        }

        public void AddSubrecord (SourceRecord record)
        {
            SubRecords.Add (record);
        }

        /// <summary>
        /// Übernimmt die Spalten der aktuellen Zeile, die die Sektion kennt, nach ihrem Spaltennamen.
        /// </summary>
        public static void AddFieldsToRecord (IDataRecord reader, ElvazoPlusLayoutSection section, SourceRecord record)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (section.ContainsField (reader.GetName (i)) && !reader.IsDBNull (i))
                {
                    record.AddField (reader.GetName (i), reader[i].ToString ());
                }
            }
        }
    }
}
