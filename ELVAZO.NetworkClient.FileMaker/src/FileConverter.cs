/*
 * Turns a source file with a column-description header into calls on an ITargetFile. The first
 * line, minus its 4-character prefix, is parsed by ParseHeader into HeaderInfo entries; these go
 * to WriteHeader. Each later line becomes one WriteRecord with a record number starting at 1, and
 * WriteEndOfFile follows the last line. ConvertFile cuts fields out by the header's positions and
 * lengths, while ConvertFileVariable splits each line at tabs. Both read the source with code page
 * 1252.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker
{
	public static class FileConverter
	{
		/// <summary>
		/// Fixed-width variant: header positions are 1-based offsets into each line after its
		/// prefix.
		/// </summary>
		public static void ConvertFile(string sourceFile, ITargetFile targetFile)
		{
			char cFieldSep = Convert.ToChar("\t");

			using (StreamReader srSourceFile = new StreamReader(sourceFile, Encoding.GetEncoding(1252)))
			{
				String header = srSourceFile.ReadLine();//die ersten 4 Zeichen im Kopf überspringen
				if (header == null)
				{
					throw new ArgumentException("Ungültiger Header");
				}
				// An empty file is rejected above; a header line shorter than 4 characters makes
				// Substring throw.
				header = header.Substring(4);
				List<HeaderInfo> lstHeader = ParseHeader(header);
				targetFile.WriteHeader(lstHeader);

				String sRow;
				Int32 iRec = 0;
				while ((sRow = srSourceFile.ReadLine()) != null)
				{
					List<string> recordColumns = new List<string>();
					iRec++;//Satznummer erhöhen
					// Tabs become spaces rather than being removed, so character offsets stay as
					// in the source. Math.Min turns lines shorter than 4 characters into an empty
					// string instead of throwing.
					string sData = sRow.Substring(Math.Min(4, sRow.Length)).Replace(cFieldSep, ' ');// die ersten 4 Zeichen im Satz und alle Tabs überspringen
					for (Int32 pos = 0; pos < lstHeader.Count; pos++)
					{
						Int32 len = lstHeader[pos].Len;
						// A line that ends inside a field shortens it. For Position 5, Len 10 and
						// a 9-character line, len = 9 - 5 + 1 = 5, giving characters 5 to 9. A
						// 3-character line gives len -1 and an empty column, so every record has
						// exactly one entry per header column.
						if (sData.Length <  lstHeader[pos].Position - 1 + lstHeader[pos].Len)
						{
							len = sData.Length - lstHeader[pos].Position + 1;
						}
						if (len > 0)
						{
							recordColumns.Add(sData.Substring(lstHeader[pos].Position - 1, len));
						}
						else
						{
							recordColumns.Add("");
						}

					}
					targetFile.WriteRecord(iRec, recordColumns);
				}
				targetFile.WriteEndOfFile();
			}
		}

		/// <summary>
		/// Tab-delimited variant: columns come from splitting at tabs, and header positions and
		/// lengths are not used here.
		/// </summary>
		public static void ConvertFileVariable(string sourceFile, ITargetFile targetFile)
		{
			char cFieldSep = Convert.ToChar("\t");

			using (StreamReader srSourceFile = new StreamReader(sourceFile, Encoding.GetEncoding(1252)))
			{
				String sHeadText = srSourceFile.ReadLine();//die ersten 4 Zeichen im Kopf überspringen
				if (sHeadText == null)
				{
					throw new ArgumentException("Ungültiger Header");
				}
				sHeadText = sHeadText.Substring(4);
				List<HeaderInfo> lstHeader = ParseHeader(sHeadText);
				targetFile.WriteHeader(lstHeader);

				String sRow;
				Int32 iRec = 0;
				while ((sRow = srSourceFile.ReadLine()) != null)
				{
					List<string> recordColumns = sRow.Substring(Math.Min(4, sRow.Length)).Split(cFieldSep).ToList();//die ersten 4 Zeichen im Satz entfernen und am Tab trennen
					// Short rows are padded with empty strings up to the header count: 5 header
					// columns and 3 parts give 2 extra "". Longer rows keep their extra columns.
					Int32 diff = lstHeader.Count - recordColumns.Count;
					if (diff > 0)
					{
						recordColumns.AddRange(Enumerable.Range(0, diff).Select<int,string>((i) => "").ToArray());
					}

					iRec++;//Satznummer erhöhen
					targetFile.WriteRecord(iRec, recordColumns.ToList());
				}
				targetFile.WriteEndOfFile();
			}
		}
		/// <summary>
		/// The header is a flat tab-separated list of 4-tuples: position, length, type, title.
		/// Integer division drops fields that do not fill a whole tuple, so 9 fields give 2
		/// entries. A non-numeric position or length throws.
		/// </summary>
		public static List<HeaderInfo> ParseHeader(String header)
		{
			List<HeaderInfo> lstHeaderInfos = new List<HeaderInfo>();
			string[] columns = header.Split(new char[] { '\t' });
			Int32 i = 0;
			for (Int32 n = 0; n <= columns.Length / 4 - 1; n++)
			{
				HeaderInfo hi = new HeaderInfo();
				hi.Position = Convert.ToInt32(columns[i]);
				hi.Len = Convert.ToInt32(columns[i + 1]);
				hi.Type = columns[i + 2];
				hi.Title = columns[i + 3];

				lstHeaderInfos.Add(hi);
				i += 4;
			}
			return lstHeaderInfos;
		}

	}
	/// <summary>
	/// One column description from the header. Position is 1-based, and the writers compare Type
	/// against "A", and AccdbFile also against "S".
	/// </summary>
	public class HeaderInfo
	{
		private int _position;
		private int _length;
		private string _type;
		private string _title;
		public Int32 Position
		{
			get { return _position; }
			set { _position = value; }
		}
		public Int32 Len
		{
			get { return _length; }
			set { _length = value; }
		}
		public String Type
		{
			get { return _type; }
			set { _type = value; }
		}
		public String Title
		{
			get { return _title; }
			set { _title = value; }
		}
	}
}
