/*
 * Writes rows as fixed-width text with no header line; WriteHeader only stores the column list.
 * Each WriteRecord passes every value and its column length to StringExtender: PadExactRight for
 * type "A", PadExactLeft otherwise. The list variant given to Init decides the layout. "@C" trims
 * and ends each row with a line break, "@E" trims but writes rows back to back, and any other
 * variant writes untrimmed rows with no separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    public class DatFile : ITargetFile, IDisposable
    {
        private TextWriter _writer = null;
        private List<HeaderInfo> lstColumnNames = null;
		private string _targetFile;


		/// <summary>
		/// Both flags default to false and are set only in Init.
		/// </summary>
		private bool writeNewLine { get; set; }
		private bool rightTrim { get; set; }

		public void Init(string targetFile, string programmName, string listenvariante)
		{
			if (listenvariante == "@C")
			{
				writeNewLine = true;
				rightTrim = true;
			}
			else if (listenvariante == "@E")
			{
				rightTrim = true;
			}

			_writer = new StreamWriter(targetFile, false, Encoding.Default);
			_targetFile = targetFile;

		}

		public void WriteHeader(List<HeaderInfo> lstColumnNames)
		{
			this.lstColumnNames = lstColumnNames;
		}

		public void WriteRecord(int recnum, List<string> lstRowData)
		{
			StringBuilder sb = new StringBuilder();
			for (Int32 i = 0; i < lstRowData.Count; i++)
			{
				switch (lstColumnNames[i].Type)
				{
					case "A":
						sb.Append(StringExtender.PadExactRight(lstRowData[i],lstColumnNames[i].Len));
						break;
					default:
						sb.Append(StringExtender.PadExactLeft(lstRowData[i], lstColumnNames[i].Len));
						break;
				}
			}

			string rowData = sb.ToString();

			if (rightTrim)
			{
				// Trimming runs on the whole row, so only trailing blanks at the end of the last
				// columns are removed.
				rowData = rowData.TrimEnd();
			}
			if (writeNewLine)
			{
				_writer.WriteLine(rowData);
			}
			else
			{
				_writer.Write(rowData);
			}

		}
        public void WriteEndOfFile()
        {
            this._writer.Flush();
            this._writer.Close();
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
