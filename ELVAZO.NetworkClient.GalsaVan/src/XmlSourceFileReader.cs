/*
 * Loads an XML file whose root element must be GalsaVan and maps each child element to the header
 * layout section of the same name. Each such child becomes a header record. Its POS children
 * become position subrecords, and its other children become fields when the section lists them.
 * Records are grouped in SourceContent entries keyed by element name. A load failure or a wrong
 * root raises NotSupportedException, while an unknown section is only logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class XmlSourceFileReader : ISourceFileReader
    {
        private static readonly ITelnoNoLog logger =
            TelnoNoLogger.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        #region ISourceFileReader Members

        public Dictionary<string, SourceContent> ParseFile (string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            var sources = new Dictionary<string, SourceContent> ();
            var xmlSource = new XmlDocument ();
            // With no resolver, Load does not fetch external resources such as DTDs or external
            // entities that the file references.
            xmlSource.XmlResolver = null;
            try
            {
                xmlSource.Load (sourceFileName);
            }
            catch (Exception exception)
            {
                throw new NotSupportedException (
                    string.Format (CultureInfo.CurrentUICulture,
                                   "Die Import-Datei '{0}' kann nicht geladen werden.",
                                   sourceFileName), exception);
            }
            // The root name is compared exactly, so its case and any namespace prefix must match.
            if (xmlSource.DocumentElement.Name != "GalsaVan")
            {
                throw new NotSupportedException (
                    string.Format (CultureInfo.CurrentUICulture,
                                   "Die Import-Datei '{0}' beginnt nicht mit dem Element 'GalsaVan').",
                                   sourceFileName));
            }
            foreach (XmlNode currentNode in xmlSource.DocumentElement.ChildNodes)
            {
                var currentHeader = configuration.LoadSection (currentNode.Name, ElvazoPlusLayoutRecordType.Header);
                if (currentHeader != null)
                {
                    var currentHeaderRecord = new SourceRecord (currentNode.Name);
                    // Repeated elements of one section add further records to the same
                    // SourceContent.
                    if (!sources.ContainsKey (currentHeaderRecord.Name))
                    {
                        sources.Add (currentHeaderRecord.Name, new SourceContent (currentHeaderRecord.Name));
                    }
                    sources[currentHeaderRecord.Name].AddRecord (currentHeaderRecord);
                    foreach (XmlNode currentFieldNode in currentNode.ChildNodes)
                    {
                        // POS is matched ignoring case, and each POS child adds one position
                        // subrecord.
                        if (currentFieldNode.Name.Equals ("POS", StringComparison.OrdinalIgnoreCase))
                        {
                            // The position record takes the header element's name. The header
                            // record is marked as Header type only once it has a POS child.
                            var currentPositionRecord = new SourceRecord (currentHeaderRecord.Name);
                            currentHeaderRecord.Type = ElvazoPlusLayoutRecordType.Header;
                            currentPositionRecord.Type = ElvazoPlusLayoutRecordType.Position;
                            currentHeaderRecord.AddSubrecord (currentPositionRecord);
                            var currentPosition = configuration.LoadSection (currentNode.Name, ElvazoPlusLayoutRecordType.Position);
                            foreach (XmlNode currentPosFieldNode in currentFieldNode.ChildNodes)
                            {
                                // Child elements that the position section does not list are
                                // ignored, and InnerText flattens any nested markup into one text
                                // value.
                                if (currentPosition.ContainsField (currentPosFieldNode.Name))
                                {
                                    currentPositionRecord.AddField (currentPosFieldNode.Name,
                                                                    currentPosFieldNode.InnerText);
                                }
                            }
                        }
                        else if (currentHeader.ContainsField (currentFieldNode.Name))
                        {
                            // Header fields follow the same rule, so elements the section does not
                            // list are dropped without a log entry.
                            currentHeaderRecord.AddField (currentFieldNode.Name, currentFieldNode.InnerText);
                        }
                    }
                }
                else
                {
                    logger.DebugFormat (
                        "Sektion '{0}' in der XML-Datei '{1}' ist keine gültige Satzart.", currentNode.Name,
                        sourceFileName);
                }
            }
            return sources;
        }

        #endregion
    }
}
