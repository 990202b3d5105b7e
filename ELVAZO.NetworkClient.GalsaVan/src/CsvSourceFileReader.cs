/*
 * Reads a semicolon-separated text file into records of one layout section and returns them in a
 * dictionary keyed by the section name. Each line is first split into tokens, with quote handling.
 * A counter then steps through the leading lines: the section name, the header field names and,
 * for header sections only, the position field names. After that, lines marked "K" become header
 * records with the following "P" lines attached, while every line of a general section becomes a
 * record. An unknown section stops reading after a debug log entry, and any exception is rethrown
 * as NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class CsvSourceFileReader : ISourceFileReader
    {
        /// <summary>
        /// Shared class logger, used only for debug entries about skipped sections and lines.
        /// </summary>
        private static readonly ITelnoNoLog logger =
            TelnoNoLogger.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        #region ISourceFileReader Members

        /// <summary>
        /// The returned dictionary holds at most one entry, because only the first line adds one;
        /// an empty file yields an empty dictionary.
        /// </summary>
        public Dictionary<string, SourceContent> ParseFile (string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            var sources = new Dictionary<string, SourceContent> ();
            SourceContent currentSource = null;
            ElvazoPlusLayoutSection currentHeader = null;
            string[] headerNames = null;
            ElvazoPlusLayoutSection currentPosition = null;
            string[] positionNames = null;
            SourceRecord currentHeaderRecord = null;
            // Counts the leading lines consumed. It stays at 2 once data starts in a general
            // section and reaches 3 in a header section.
            int leadingLinesRead = 0;
            try
            {
                string line;
                using (var inputFile = new StreamReader (sourceFileName, Encoding.Default))
                {
                    // ReadLine splits at line breaks, so a quoted field cannot span lines; an
                    // unclosed quote simply runs to the end of the line.
                    while ((line = inputFile.ReadLine ()) != null)
                    {
                        var tokens = new List<string> ();
                        var tokenBuffer = new StringBuilder ();
                        var quotationFlag = false;
                        for (var charIndex = 0; charIndex < line.Length; charIndex++)
                        {
                            if (line[charIndex] == '\"')
                            {
                                // A doubled quote becomes one literal quote, inside or outside
                                // quotes, and the second quote is skipped; for example "a""b"
                                // gives the token a"b. A single quote only toggles the flag and is
                                // not kept.
                                if (line.Length > charIndex + 1 && line[charIndex + 1] == '\"')
                                {
                                    tokenBuffer.Append ('\"');
                                    charIndex++;
                                }
                                else
                                {
                                    quotationFlag = !quotationFlag;
                                }
                            }
                            else if (line[charIndex] == ';')
                            {
                                if (!quotationFlag)
                                {
                                    tokens.Add (tokenBuffer.ToString ());
                                    tokenBuffer = new StringBuilder ();
                                }
                                else
                                {
                                    tokenBuffer.Append (line[charIndex]);
                                }
                            }
                            else
                            {
                                tokenBuffer.Append (line[charIndex]);
                            }
                        }
                        // The last token is added after the loop, so a line with no semicolon
                        // gives one token and an empty line gives one empty token; the count check
                        // below holds for every line.
                        tokens.Add (tokenBuffer.ToString ());
                        if (tokens.Count > 0)
                        {
                            if (leadingLinesRead == 0)
                            {
                                currentHeader = configuration.LoadSection (tokens[0], ElvazoPlusLayoutRecordType.Header);
                                if (currentHeader == null)
                                {
                                    logger.DebugFormat (
                                        "Sektion '{0}' in der CSV-Datei '{1}' ist keine gültige Satzart.", tokens[0],
                                        sourceFileName);
                                    // Stops reading; with no section loaded, the method returns an
                                    // empty dictionary.
                                    break;
                                }
                                currentSource = new SourceContent (currentHeader.Name);
                                sources.Add (currentHeader.Name, currentSource);
                                leadingLinesRead++;
                            }
                            else if (leadingLinesRead == 1)
                            {
                                // Names pair with data tokens by index, index 0 included, so in
                                // header sections the first name belongs to the "K" marker column.
                                headerNames = tokens.ToArray ();
                                leadingLinesRead++;
                            }
                            else if (leadingLinesRead == 2 && currentHeader.RecordType == ElvazoPlusLayoutRecordType.Header)
                            {
                                // The position layout is looked up under the header section's
                                // name, and this third line supplies its field names.
                                currentPosition = configuration.LoadSection (currentHeader.Name, ElvazoPlusLayoutRecordType.Position);
                                if (currentPosition == null)
                                {
                                    logger.DebugFormat (
                                        "Sektion '{0}' in der CSV-Datei '{1}' ist keine gültige Satzart.", tokens[0],
                                        sourceFileName);
                                    // Stops reading, but the section's empty content is already in
                                    // the dictionary and is returned.
                                    break;
                                }
                                positionNames = tokens.ToArray ();
                                leadingLinesRead++;
                            }
                            else if (currentHeader.RecordType == ElvazoPlusLayoutRecordType.Header &&
                                     tokens[0] == "K")
                            {
                                // A "K" line starts a new header record that stays current, so the
                                // "P" lines that follow attach to it until the next "K" line.
                                currentHeaderRecord = new SourceRecord (currentHeader.Name);
                                currentHeaderRecord.Type = currentHeader.RecordType;
                                for (var i = 0; i < tokens.Count; i++)
                                {
                                    // Tokens beyond the count of names are dropped, and names
                                    // beyond the tokens get no field.
                                    if (headerNames != null && i < headerNames.Length)
                                    {
                                        currentHeaderRecord.AddField (headerNames[i], tokens[i]);
                                    }
                                }
                                if (currentSource != null)
                                {
                                    currentSource.AddRecord (currentHeaderRecord);
                                }
                            }
                            else if (currentHeader.RecordType == ElvazoPlusLayoutRecordType.Header &&
                                     tokens[0] == "P")
                            {
                                var currentPositionRecord = new SourceRecord (currentPosition.Name);
                                currentPositionRecord.Type = currentPosition.RecordType;
                                for (var i = 0; i < tokens.Count; i++)
                                {
                                    if (positionNames != null && i < positionNames.Length)
                                    {
                                        currentPositionRecord.AddField (positionNames[i], tokens[i]);
                                    }
                                }
                                // A "P" line that comes before any "K" line is built but not kept.
                                if (currentHeaderRecord != null)
                                {
                                    currentHeaderRecord.SubRecords.Add (currentPositionRecord);
                                }
                            }
                            else if (currentHeader.RecordType == ElvazoPlusLayoutRecordType.General)
                            {
                                // In a general section every line after the names line becomes a
                                // record, whatever its first token.
                                var currentRecord = new SourceRecord (currentHeader.Name);
                                currentRecord.Type = currentHeader.RecordType;
                                for (var i = 0; i < tokens.Count; i++)
                                {
                                    if (headerNames != null && i < headerNames.Length)
                                    {
                                        currentRecord.AddField (headerNames[i], tokens[i]);
                                    }
                                }
                                if (currentSource != null)
                                {
                                    currentSource.AddRecord (currentRecord);
                                }
                            }
                            else
                            {
                                // Header sections reach this point for lines whose first token is
                                // neither "K" nor "P"; such lines are logged and skipped.
                                logger.DebugFormat (
                                    "Zeile '{0}' in der CSV-Datei '{1}' ist ungültig.", line, sourceFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Wraps any exception from opening or reading the file, or from the layout
                // lookups, and keeps it as the inner exception.
                throw new NotSupportedException (
                    string.Format (CultureInfo.CurrentUICulture,
                                   "Die Import-Datei '{0}' kann nicht geladen werden.",
                                   sourceFileName), exception);
            }
            return sources;
        }

        #endregion
    }
}
