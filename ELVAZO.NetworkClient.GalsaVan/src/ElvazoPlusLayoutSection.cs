using System.Collections.Generic;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class ElvazoPlusLayoutSection
    {
        public ElvazoPlusLayoutSection ()
        {
            Fields = new List<ElvazoPlusLayoutField> ();
        }

        public string Name { get; set; }

        public ElvazoPlusLayoutRecordType RecordType { get; set; }

        public List<ElvazoPlusLayoutField> Fields { get; private set; }

        public bool ContainsField (string fieldName)
        {
            return Fields.Exists (f => f.Name == fieldName);
        }
    }

    internal class ElvazoPlusLayoutField
    {
        public string Name { get; set; }

        public ElvazoPlusLayoutFieldType FieldType { get; set; }

        public int Length { get; set; }
    }
}
