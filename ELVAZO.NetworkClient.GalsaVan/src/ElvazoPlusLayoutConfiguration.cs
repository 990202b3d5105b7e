using System;
using System.Collections.Generic;
using System.Xml;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Das ELVAZO Plus Layout aus der Layout-Datei (siehe ElvazoPlusLayout.xml): die Sektionen in ihrer Reihenfolge.
    /// </summary>
    internal class ElvazoPlusLayoutConfiguration
    {
        public ElvazoPlusLayoutConfiguration (string layoutFileName)
        {
            var layout = new XmlDocument ();
            layout.XmlResolver = null;
            layout.Load (layoutFileName);
            Sections = new List<ElvazoPlusLayoutSection> ();
            foreach (XmlElement sectionNode in layout.DocumentElement.SelectNodes ("Section"))
            {
                var section = new ElvazoPlusLayoutSection
                {
                    Name = sectionNode.GetAttribute ("Name"),
                    RecordType = (ElvazoPlusLayoutRecordType) Enum.Parse (typeof (ElvazoPlusLayoutRecordType), sectionNode.GetAttribute ("RecordType"))
                };
                foreach (XmlElement fieldNode in sectionNode.SelectNodes ("Field"))
                {
                    section.Fields.Add (new ElvazoPlusLayoutField
                    {
                        Name = fieldNode.GetAttribute ("Name"),
                        FieldType = (ElvazoPlusLayoutFieldType) Enum.Parse (typeof (ElvazoPlusLayoutFieldType), fieldNode.GetAttribute ("Type")),
                        Length = int.Parse (fieldNode.GetAttribute ("Length"))
                    });
                }
                Sections.Add (section);
            }
        }

        public List<ElvazoPlusLayoutSection> Sections { get; private set; }

        /// <summary>
        /// Liefert die Sektion zum Namen; Position sucht die Positionen, Header auch eine Sektion der Art General.
        /// Null, wenn das Layout die Sektion nicht kennt.
        /// </summary>
        public ElvazoPlusLayoutSection LoadSection (string sectionName, ElvazoPlusLayoutRecordType recordType)
        {
            var positionWanted = recordType == ElvazoPlusLayoutRecordType.Position;
            return Sections.Find (s => s.Name == sectionName && (s.RecordType == ElvazoPlusLayoutRecordType.Position) == positionWanted);
        }
    }
}
