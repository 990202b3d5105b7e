using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Setzt eine Import-Datei (CSV, XML, XLS) nach einem ELVAZO Plus Layout in eine Datei mit Sätzen fester Länge um.
    /// Aufruf über ZaltaRix.exe: ZaltaRix.exe ELVAZO.NetworkClient.GalsaVan.dll Layout-Datei Import-Datei Ziel-Datei
    /// </summary>
    public static class ElvazoPlusFileConverter
    {
        private static readonly ITelnoNoLog logger =
            TelnoNoLogger.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        /// <summary>
        /// Exit-Codes: 0 umgesetzt, 1 Aufruf falsch, 2 Layout-Datei nicht lesbar, 3 Dateityp nicht unterstützt,
        /// 4 Import-Datei nicht lesbar (auch: kein Daten-Provider für Excel), 5 Wert passt nicht ins Layout,
        /// 6 Ziel-Datei nicht schreibbar.
        /// Die Sätze werden je Sektion in der Reihenfolge des Layouts geschrieben, ein Satz je Zeile, die Positionen
        /// hinter ihrem Kopfsatz; die Felder in der Reihenfolge und Länge des Layouts.
        /// </summary>
        public static int Main (string[] args)
        {
            if (args.Length != 3)
            {
                return Fail (1, "Aufruf: ZaltaRix.exe ELVAZO.NetworkClient.GalsaVan.dll <Layout-Datei> <Import-Datei> <Ziel-Datei>", null);
            }
            ElvazoPlusLayoutConfiguration configuration;
            try
            {
                configuration = new ElvazoPlusLayoutConfiguration (args[0]);
            }
            catch (Exception exception)
            {
                return Fail (2, string.Format (CultureInfo.CurrentUICulture, "Die Layout-Datei '{0}' kann nicht geladen werden.", args[0]), exception);
            }
            ISourceFileReader reader;
            switch (Path.GetExtension (args[1]).ToUpperInvariant ())
            {
                case ".CSV":
                    reader = new CsvSourceFileReader ();
                    break;
                case ".XML":
                    reader = new XmlSourceFileReader ();
                    break;
                case ".XLS":
                case ".XLSX":
                    reader = new XlsSourceFileReader ();
                    break;
                default:
                    return Fail (3, string.Format (CultureInfo.CurrentUICulture, "Der Dateityp der Import-Datei '{0}' wird nicht unterstützt.", args[1]), null);
            }
            Dictionary<string, SourceContent> sources;
            try
            {
                sources = reader.ParseFile (args[1], configuration);
            }
            catch (Exception exception)
            {
                return Fail (4, exception.Message, exception);
            }
            var lines = new List<string> ();
            try
            {
                foreach (var section in configuration.Sections)
                {
                    SourceContent content;
                    if (section.RecordType != ElvazoPlusLayoutRecordType.Position && sources.TryGetValue (section.Name, out content))
                    {
                        var position = configuration.LoadSection (section.Name, ElvazoPlusLayoutRecordType.Position);
                        foreach (var record in content.Records)
                        {
                            lines.Add (FormatRecord (section, record));
                            foreach (var subRecord in record.SubRecords)
                            {
                                lines.Add (FormatRecord (position, subRecord));
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                return Fail (5, string.Format (CultureInfo.CurrentUICulture, "Die Import-Datei '{0}' passt nicht zum Layout.", args[1]), exception);
            }
            try
            {
                // Ohne Byte Order Mark, wie die CSV-Datei mit Encoding.Default gelesen wird.
                File.WriteAllBytes (args[2], Encoding.Default.GetBytes (string.Concat (lines.ConvertAll (l => l + Environment.NewLine))));
            }
            catch (Exception exception)
            {
                return Fail (6, string.Format (CultureInfo.CurrentUICulture, "Die Ziel-Datei '{0}' kann nicht geschrieben werden.", args[2]), exception);
            }
            logger.DebugFormat ("{0} Sätze aus '{1}' nach '{2}' geschrieben.", lines.Count, args[1], args[2]);
            return 0;
        }

        /// <summary>
        /// Liefert den Namen des installierten Microsoft.ACE.OLEDB-Providers oder null.
        /// </summary>
        public static string FindOleDBAceProvider ()
        {
            try
            {
                foreach (DataRow row in new OleDbEnumerator ().GetElements ().Rows)
                {
                    var name = row["SOURCES_NAME"].ToString ();
                    if (name.StartsWith ("Microsoft.ACE.OLEDB.", StringComparison.OrdinalIgnoreCase))
                    {
                        return name;
                    }
                }
            }
            catch (Exception exception)
            {
                // Mono kennt kein OLE DB (NotImplementedException): dann gibt es keinen Provider.
                logger.DebugFormat ("Die OLE DB-Provider können nicht aufgezählt werden: {0}", exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Ein Satz mit fester Länge: Alpha links, Numeric rechtsbündig mit Nullen, Date (deutsch, TT.MM.JJJJ) als yyyyMMdd.
        /// </summary>
        private static string FormatRecord (ElvazoPlusLayoutSection section, SourceRecord record)
        {
            var line = new StringBuilder ();
            foreach (var field in section.Fields)
            {
                string value;
                record.Fields.TryGetValue (field.Name, out value);
                value = value ?? string.Empty;
                if (field.FieldType == ElvazoPlusLayoutFieldType.Numeric)
                {
                    value = value.PadLeft (field.Length, '0');
                }
                else if (field.FieldType == ElvazoPlusLayoutFieldType.Date && value.Length > 0)
                {
                    value = DateTime.Parse (value, CultureInfo.GetCultureInfo ("de-DE")).ToString ("yyyyMMdd", CultureInfo.InvariantCulture);
                }
                if (value.Length > field.Length)
                {
                    throw new FormatException (string.Format (CultureInfo.CurrentUICulture,
                                                              "Der Wert '{0}' ist für das Feld '{1}' ({2} Zeichen) zu lang.",
                                                              value, field.Name, field.Length));
                }
                line.Append (value.PadRight (field.Length));
            }
            return line.ToString ();
        }

        private static int Fail (int exitCode, string message, Exception exception)
        {
            logger.Error (message, exception);
            var reason = exception == null ? message : exception.GetBaseException ().Message;
            Console.Error.WriteLine (reason == message ? message : message + " " + reason);
            return exitCode;
        }
    }
}
