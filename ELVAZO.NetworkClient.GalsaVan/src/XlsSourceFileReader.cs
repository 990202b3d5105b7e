/*
 * Reads an Excel workbook through an OLE DB ACE provider and turns each worksheet whose name
 * matches a header layout section into records. Each sheet is read row by row. In a header
 * section, the first row whose first cell is "P" supplies the position field names, and later "P"
 * rows become position records under the latest header record. All other rows, including every row
 * of a general section, become records of the sheet's section. Results are grouped by section
 * name, and a missing provider or any read failure ends in a NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class XlsSourceFileReader : ISourceFileReader
    {
        #region ISourceFileReader Members

        /// <summary>
        /// Sheets with no matching header section are skipped without a log entry, so a workbook
        /// with no matching sheet yields an empty dictionary.
        /// </summary>
        public Dictionary<string, SourceContent> ParseFile (string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            var sources = new Dictionary<string, SourceContent> ();
            // An empty provider name means the workbook cannot be opened. This error is thrown
            // before the try block, so it is not wrapped in the read error below.
            var dbProvider = ElvazoPlusFileConverter.FindOleDBAceProvider ();
            if (string.IsNullOrEmpty (dbProvider))
            {
                throw new NotSupportedException (string.Format (
                    CultureInfo.CurrentUICulture,
                    "Es ist kein Daten-Provider für Zugriff auf die Excel-Datei '{0}' installiert!",
                    sourceFileName));
            }
            try
            {
                // HDR=YES makes each sheet's first row the column names, and IMEX=1 puts the Excel
                // driver in import mode, where mixed columns are read as text.
                var connectionString = string.Format (CultureInfo.InvariantCulture,
                                                       "Provider={0}; Data Source={1}; Extended Properties=\"Excel 12.0; HDR=YES; IMEX=1;\"",
                                                       dbProvider,
                                                       sourceFileName);
                using (var oleConnection = new OleDbConnection (connectionString))
                {
                    oleConnection.Open ();
                    // Lists the workbook's tables. Worksheet names end in "$", which is removed
                    // for the section lookup and added back in the query, so a sheet "Orders$" is
                    // looked up as "Orders" and read with SELECT * FROM [Orders$].
                    var schemaTable = oleConnection.GetOleDbSchemaTable (OleDbSchemaGuid.Tables, null);
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        var tableName = row["TABLE_NAME"].ToString ();
                        var currentHeader = configuration.LoadSection (tableName.Replace ("$", ""), ElvazoPlusLayoutRecordType.Header);
                        if (currentHeader != null)
                        {
                            var oleCommand = oleConnection.CreateCommand ();
                            oleCommand.CommandText = "SELECT * FROM [" + currentHeader.Name + "$]";
                            var reader = oleCommand.ExecuteReader ();
                            if (reader != null && !reader.IsClosed)
                            {
                                // Position state is kept per sheet, so each sheet needs its own
                                // "P" names row before its position rows.
                                SourceRecord currentHeaderRecord = null;
                                ElvazoPlusLayoutSection currentPosition = null;
                                string[] positionNames = null;
                                while (reader.Read ())
                                {
                                    // reader[0] is an object, so the test matches only when the
                                    // first cell holds the string "P"; in a general section no row
                                    // takes this branch.
                                    if (currentHeader.RecordType == ElvazoPlusLayoutRecordType.Header && reader[0].Equals ("P"))
                                    {
                                        // The first "P" row of a sheet is taken as the names row
                                        // for positions rather than as data, and its non-null
                                        // cells become the names.
                                        if (currentPosition == null)
                                        {
                                            currentPosition = configuration.LoadSection (currentHeader.Name, ElvazoPlusLayoutRecordType.Position);
                                            var nameList = new List<string>();
                                            for (var i = 0; i < reader.FieldCount; i++)
                                            {
                                                if (!reader.IsDBNull (i))
                                                {
                                                    nameList.Add (reader.GetString (i));
                                                }
                                            }
                                            positionNames = nameList.ToArray();
                                        }
                                        else
                                        {
                                            var currentPositionRecord = new SourceRecord (currentPosition.Name);
                                            currentPositionRecord.Type = currentPosition.RecordType;
                                            for (var i = 0; i < reader.FieldCount; i++)
                                            {
                                                // Cells are matched to names by index and are kept
                                                // only when the position section contains that field
                                                // and the cell is not null.
                                                if (positionNames != null && i < positionNames.Length)
                                                {
                                                    var colName = positionNames[i];
                                                    if (currentPosition.ContainsField (colName))
                                                    {
                                                        if (!reader.IsDBNull (i))
                                                        {
                                                            currentPositionRecord.AddField (colName, reader[i].ToString ());
                                                        }
                                                    }
                                                }
                                            }
                                            // The same row is also passed to
                                            // SourceRecord.AddFieldsToRecord with the position
                                            // section, after the index-based fields above.
                                            SourceRecord.AddFieldsToRecord (reader, currentPosition, currentPositionRecord);
                                            // Position rows that come before the first header row
                                            // of a sheet are built but not kept.
                                            if (currentHeaderRecord != null)
                                            {
                                                currentHeaderRecord.SubRecords.Add (currentPositionRecord);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Each non-"P" row starts a new header record that becomes
                                        // the parent of the "P" rows after it; records of one
                                        // section share a single SourceContent.
                                        currentHeaderRecord = new SourceRecord (currentHeader.Name);
                                        currentHeaderRecord.Type = currentHeader.RecordType;
                                        if (!sources.ContainsKey (currentHeaderRecord.Name))
                                        {
                                            sources.Add (currentHeaderRecord.Name, new SourceContent (currentHeaderRecord.Name));
                                        }
                                        sources[currentHeaderRecord.Name].AddRecord (currentHeaderRecord);
                                        SourceRecord.AddFieldsToRecord (reader, currentHeader, currentHeaderRecord);
                                    }
                                }
                                // Closes the reader after the last row of each sheet, before the
                                // next sheet is queried on the same connection.
                                if (!reader.IsClosed)
                                {
                                    reader.Close ();
                                }
                            }
                        }
                    }
                    oleConnection.Close ();
                }
            }
            catch (Exception exception)
            {
                // Wraps failures from opening the workbook, the schema lookup, the queries or the
                // layout lookups, and keeps the file name in the message.
                throw new NotSupportedException (
                    string.Format (CultureInfo.CurrentUICulture,
                                   "Die Import-Datei '{0}' kann nicht gelesen werden.",
                                   sourceFileName), exception);
            }
            return sources;
        }

        #endregion
    }
}
