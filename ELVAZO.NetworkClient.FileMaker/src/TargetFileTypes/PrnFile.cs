/*
 * Writes a boxed text table. The header row and each data row are framed by '|', with each cell
 * sized to its column length. A separator line of '+' and '-' goes above and below the header and
 * once more at the end. WriteHeader builds that separator and stores the column list used by
 * WriteRecord, so it must run after Init and before any record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes    
{
    public class PrnFile : ITargetFile, IDisposable
    {
        private TextWriter _writer = null;
        private List<HeaderInfo> lstColumnNames = null;
        /// <summary>
        /// Empty until WriteHeader; then one '+', followed by Len dashes and a '+' for each column.
        /// </summary>
        private string separatorLine = string.Empty;
        

		public void Init(string targetFile, string programmName, string listenvariante)
		{
			_writer = new StreamWriter(targetFile, false, Encoding.Default);
		}

		public void WriteHeader(List<HeaderInfo> lstColumnNames)
        {
			this.lstColumnNames = lstColumnNames;
            CreateSeparatorLine(lstColumnNames);
            StringBuilder sbLine1 = new StringBuilder();
            for (Int32 i = 0; i < lstColumnNames.Count; i++)
            {
                // A null or empty title becomes a single space before padding. This changes the
                // shared HeaderInfo objects, so later users of the list see it too.
                if(string.IsNullOrEmpty(lstColumnNames[i].Title))
                {
                    lstColumnNames[i].Title = " ";
                }
                // The leading bar goes only before the first cell; every cell is followed by its
                // own bar.
                if (i == 0) sbLine1.Append('|');
                switch (lstColumnNames[i].Type)
                {
                    case "A":
                        // Text columns use PadExactRight and all other types PadExactLeft, the
                        // same as in WriteRecord, so titles line up with values.
                        sbLine1.Append(lstColumnNames[i].Title.PadExactRight(lstColumnNames[i].Len));
                        break;
                    default:
                        sbLine1.Append(lstColumnNames[i].Title.PadExactLeft(lstColumnNames[i].Len));
                        break;
                }
                sbLine1.Append('|');
            }
            _writer.WriteLine(separatorLine);
            _writer.WriteLine(sbLine1);
            _writer.WriteLine(separatorLine);

        }

		public void WriteRecord(Int32 recnum, List<string> lstRowData)
		{
			StringBuilder sbLine = new StringBuilder();
			for (Int32 i = 0; i < lstRowData.Count; i++)
			{
				if (i == 0) sbLine.Append('|');
				switch (lstColumnNames[i].Type)
				{
					case "A":
						sbLine.Append(lstRowData[i].PadExactRight(lstColumnNames[i].Len));
						break;
					default:
						sbLine.Append(lstRowData[i].PadExactLeft(lstColumnNames[i].Len));
						break;
				}
				sbLine.Append('|');
			}
			_writer.WriteLine(sbLine);
        }

        public void WriteEndOfFile()
        {
            // Closing separator after the last row; if WriteHeader never ran, this is an empty
            // line.
            _writer.WriteLine(separatorLine);
            _writer.Flush();
			_writer.Close();
        }

        /// <summary>
        /// Two columns of length 3 and 5 give +---+-----+.
        /// </summary>
        private void CreateSeparatorLine(List<HeaderInfo> lstColumnNames)
        {
            StringBuilder sbhyphen = new StringBuilder("+");
            foreach (HeaderInfo hi in lstColumnNames)
            {
                sbhyphen.Append('-', hi.Len);
                sbhyphen.Append('+');
            }
            separatorLine = sbhyphen.ToString();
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
