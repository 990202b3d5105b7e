/*
 * Writes the data into one worksheet of an Excel workbook through COM interop. Init starts Excel
 * and then picks the sheet. If the target file exists, it reuses the sheet named program_variant
 * and clears its cells, or adds a sheet of that name. Otherwise it creates a new workbook and
 * names its active sheet. Titles go to row 1 and record n to row n+1 through the shared _range.
 * WriteEndOfFile saves and closes the workbook, and Dispose releases the COM references held in
 * the fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using excel = Microsoft.Office.Interop.Excel;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
	internal class XlsxFile : ITargetFile, IDisposable
	{
		private excel.Application _app = null;
		private excel.Workbook _workbook = null;
		private excel.Worksheet _worksheet = null;
		private excel.Range _range = null;
		private string _programmName;
		private string _listenvariante;
		private string _targetFile;

		public void Init(string targetFile, string programmName, string listenvariante)
		{
            try
            {
				// The instance is created from a fixed CLSID and cast to the interop type. Any
				// failure becomes a NotSupportedException saying Excel is not installed.
				Type officeType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
				_app = (excel.Application)Activator.CreateInstance(officeType);
			}
			catch(Exception)
            {
                throw new NotSupportedException(@"Auf dieser Arbeitsstation ist Microsoft Excel nicht installiert und es kann keine Ausgabe im XLSX Format erstellt werden.");
            }

			_programmName = programmName;
			_listenvariante = listenvariante;
			_targetFile     = targetFile;
			// Unlike AccdbFile, the variant is always appended, even with a leading "@": "ABC" and
			// "@C" give ABC_@C.
			string sheetName = _programmName + "_" + listenvariante;

			excel.Workbooks workbooks = _app.Workbooks;
			try
			{
				if (File.Exists(_targetFile)) 
				{
					_workbook = workbooks.Open(targetFile);
					excel.Sheets sheets = _workbook.Worksheets;
					try
					{
						bool bFound = false;
						// Sheets that do not match are released right away. The matching one is
						// kept as _worksheet, and the loop stops before releasing it.
						foreach (excel.Worksheet ws in sheets)
						{
							if (ws.Name == sheetName)
							{
								_worksheet = ws;
								_worksheet.Cells.Clear();
								bFound = true;
							}
							if (bFound) break;
							Marshal.ReleaseComObject(ws);
						}
						if (_worksheet == null)
						{
							// No sheet had the name, so a new one is added and renamed.
							_worksheet = sheets.Add();
							_worksheet.Name = sheetName;
						}
					}
					finally
					{
						Marshal.ReleaseComObject(sheets);
					}
				}
				else
				{
					_workbook = workbooks.Add();
					_worksheet = _workbook.ActiveSheet;
					_worksheet.Name = sheetName;
				}
				// The Cells range of the chosen sheet is kept for all writes until Dispose.
				_range = _worksheet.Cells;
			}
			finally
			{
				// Released in finally so the Workbooks reference is freed even when opening or
				// adding throws.
				Marshal.ReleaseComObject(workbooks);
			}
		}

		public void WriteHeader(List<HeaderInfo> lstColumnNames)
		{
			for (Int32 i = 0; i < lstColumnNames.Count; i++)
				{
				// Excel indices are 1-based, so list index i goes to column i+1.
				_range[1, i + 1] = lstColumnNames[i].Title;
			}
		}

		public void WriteRecord(Int32 recnum, List<string> lstRowData)
		{
			for (Int32 i = 0; i < lstRowData.Count; i++)
			{
				// recnum starts at 1 in FileConverter, so record 1 lands in row 2, below the
				// titles.
				_range[recnum + 1, i + 1] = lstRowData[i];
			}
		}

		public void WriteEndOfFile()
		{
			// A never-saved workbook has an empty Path, so only a new workbook is saved under the
			// target name. An opened file is saved by Close(true).
			if (string.IsNullOrEmpty(_workbook.Path))
			{
				_workbook.SaveAs(_targetFile);
			}
			_workbook.Close(true);
			
		}

		#region IDispose Implementation
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Releases the references in the order range, sheet, workbook, application, and sets each
		/// field to null.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_range != null)
				{
					Marshal.ReleaseComObject(_range);
					_range = null;
				}
				if (_worksheet != null)
				{
					Marshal.ReleaseComObject(_worksheet);
					_worksheet = null;
				}
				if (_workbook != null)
                {
					Marshal.ReleaseComObject(_workbook);
					_workbook = null;
				}
				if (_app != null)
                {
					Marshal.ReleaseComObject(_app);
					_app = null;
				}
			}
		}
		#endregion
	}
}
