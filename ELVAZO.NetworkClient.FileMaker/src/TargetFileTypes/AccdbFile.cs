/*
 * Writes the converted data into a new Access database through AccessApplication. Init deletes any
 * existing target file and creates a fresh database. WriteHeader creates one table from the header
 * columns, each WriteRecord inserts one row of quoted values, and WriteEndOfFile closes the
 * database. WriteHeader also builds _sqlFieldName, which every INSERT reuses, so it must run
 * before any WriteRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
	public class AccdbFile : ITargetFile, IDisposable
	{
		private AccessApplication _app = null;
		private string _programmName;
		private string _listenvariante;
		private string _tableName;
		private string _targetFile;
		/// <summary>
		/// Column list for INSERT, built in WriteHeader; it starts null, and appending to null
		/// yields just the appended text.
		/// </summary>
		private string _sqlFieldName;

		public void Init(string targetFile, string programmName, string listenvariante)
		{
			_app = new AccessApplication();
			_programmName = programmName;
			_listenvariante = listenvariante;
			// The table name is the program name, followed by "_" and the list variant unless the
			// variant starts with "@". For example, "ABC" and "01" give ABC_01, while "ABC" and
			// "@C" give ABC.
			_tableName = _programmName + (_listenvariante.StartsWith("@") ? "" : "_" + _listenvariante);
			_targetFile = targetFile;

			if (File.Exists(targetFile))
            {
				File.Delete(targetFile);
            }
			
			_app.NewCurrentDatabase(targetFile, AccessApplication.AcNewDatabaseFormat.acNewDatabaseFormatAccess2007);

        }

		public void WriteHeader(List<HeaderInfo> lstColumnNames)
		{
			string sColumnTypes = "";
			for (Int32 i = 0; i < lstColumnNames.Count; i++)
			{
				// Type "A" maps to Text. Other types map to Integer when Len is at most 3, "S" to
				// Long above that, and everything else to Currency.
				if (lstColumnNames[i].Type == "A")
				{
					sColumnTypes += CreateValidFieldName(lstColumnNames[i].Title, i) + " Text , ";
				}
				else
				{
					if (lstColumnNames[i].Len <= 3)
					{
						sColumnTypes += CreateValidFieldName(lstColumnNames[i].Title, i) + " Integer , ";
					}
					else
					{
						if (lstColumnNames[i].Type == "S")
						{
							sColumnTypes +=  CreateValidFieldName(lstColumnNames[i].Title, i) + " Long , ";
						}
						else
						{
							sColumnTypes +=  CreateValidFieldName(lstColumnNames[i].Title, i) + " Currency , ";
						}
					}
				}
				_sqlFieldName +=  CreateValidFieldName(lstColumnNames[i].Title, i) + " , ";
			}
			// Cuts the trailing " , " (3 characters); an empty header list throws here.
			_sqlFieldName = _sqlFieldName.Substring(0, _sqlFieldName.Length - 3);
			sColumnTypes = sColumnTypes.Substring(0, sColumnTypes.Length - 3);
			_app.RunSQL("CREATE TABLE " + _tableName + " (" + sColumnTypes + ")");
		}
		public void WriteRecord(Int32 recnum, List<string> lstRowData)
		{
			string values = "";
			for (Int32 i = 0; i < lstRowData.Count; i++)
			{
				// Embedded double quotes are removed so each value stays a single quoted literal.
				values += "\"" + lstRowData[i].Replace("\"", "") + "\" , ";
			}
			values = values.Substring(0,values.Length-3);
			_app.RunSQL("INSERT INTO " + _tableName + " ( " + _sqlFieldName + " ) VALUES ( " + values + " ) ");
        }
		

		public void WriteEndOfFile()
		{
			_app.CloseCurrentDatabase();
		}

		/// <summary>
		/// Builds a bracketed, numbered column name. The listed characters and control characters
		/// are removed, then the 1-based index is put in front: title "Net. Amount" at index 2
		/// becomes [F3_NetAmount]. The numeric prefix keeps names distinct even when titles repeat
		/// or become empty.
		/// </summary>
		private string CreateValidFieldName(string fieldName, Int32 seq)
		{
			++seq;
			char[] invalidChars = new char[] { ' ', '.', ':', ',', '!', '?', '/', '\\', '-', '[', ']', '`' };

            foreach (char c in invalidChars)
                fieldName = fieldName.Replace(c.ToString(), "");
			System.Text.StringBuilder sbName = new System.Text.StringBuilder();
			foreach (char c in fieldName)
			{
				if (!char.IsControl(c))
				{
					sbName.Append(c);
				}
			}
			return "[F" + seq + "_" + sbName.ToString() + "]";
		}

		#region IDispose Implementation
		public void Dispose()
        {
            // Dispose of the Component and also tell the GC not to bother Finalizing it
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposing releases the Access instance through AccessApplication.Dispose; closing the
        /// database is done in WriteEndOfFile.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // Release the used resource if the user is Disposing us
            if (disposing)
            {
				if (_app != null)
                {
					_app.Dispose();
					_app = null;
                }
            }
        }
		#endregion
	}
}
