/*
 * Writes a semicolon-separated text file. Init opens the writer, and WriteHeader writes the quoted
 * titles and keeps the header list. WriteRecord formats each row by column type, and
 * WriteEndOfFile flushes and closes the writer. WriteRecord reads the stored header list, so
 * WriteHeader must come first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    public class CsvFile : ITargetFile, IDisposable
    {
        private TextWriter _writer = null;
        private List<HeaderInfo> lstColumnNames = null;

		public void Init(string targetFile, string programmName, string listenvariante)
		{
			// false overwrites an existing file; text is written with Encoding.Default.
			_writer = new StreamWriter(targetFile, false, Encoding.Default);
		}

		public void WriteHeader(List<HeaderInfo> lstColumnNames)
		{
			this.lstColumnNames = lstColumnNames;
			StringBuilder sbLine = new StringBuilder();

			for (Int32 i = 0; i < lstColumnNames.Count; i++)
			{
				// Double quotes inside titles become single quotes so the surrounding quotes stay
				// balanced.
				sbLine.Append("\"" + lstColumnNames[i].Title.Replace('"', '\'') + "\"");
				if (i < lstColumnNames.Count - 1)
				{
					sbLine.Append(";");
				}
			}
			_writer.WriteLine(sbLine);
		}

		public void WriteRecord(Int32 recnum, List<string> lstRowData)
		{
			StringBuilder sbLine = new StringBuilder();
			for (Int32 i = 0; i < lstRowData.Count; i++)
			{
				// The header is indexed by row position, so a row with more columns than the
				// header throws.
				switch (lstColumnNames[i].Type)
				{
					case "A":
						// Text columns get the same quote replacement, with trailing spaces
						// trimmed.
						sbLine.Append("\"" + lstRowData[i].Replace('"', '\'').TrimEnd() + "\"");
						break;
					default:
						// Other columns drop apostrophes, are parsed as invariant-culture decimals
						// and are written in the current culture. Under a German culture "1234.50"
						// comes out as 1234,50. A blank value leaves the field empty, and
						// non-numeric text throws FormatException.
						String numString = lstRowData[i].Replace("'", "").Trim();
						if (numString.Length > 0)
						{
							sbLine.Append(Convert.ToDecimal(numString, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture));
						}
						break;
				}
				if (i < lstRowData.Count - 1)
				{
					sbLine.Append(";");
				}
			}
			_writer.WriteLine(sbLine);
		}

        public void WriteEndOfFile()
        {
            _writer.Flush();
			_writer.Close();
        }

		#region IDispose Implementation
		public void Dispose()
        {
            // Dispose of the Component and also tell the GC not to bother Finalizing it
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose(bool disposing)
        {
            // Release the used resource if the user is Disposing us
            if (disposing)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }
        }
		#endregion

	}
}
