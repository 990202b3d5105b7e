/*
 * Maps an export-type name, ignoring case, to a new ITargetFile writer for CSV, XML, TXT, PRN,
 * ACCDB, XLSX or DAT. Any other name raises NotSupportedException naming the type, and a null name
 * throws in ToUpperInvariant.
 */
using ELVAZO.NetworkClient.FileMaker.TargetFileTypes;
using System;

namespace ELVAZO.NetworkClient.FileMaker
{
	public static class TargetFileFactory
	{
		public static ITargetFile GetInstance(String fileType)
		{
			switch (fileType.ToUpperInvariant())
			{
				case "CSV":
					return new CsvFile();
				case "XML":
                    return new XmlFile();
                case "TXT":
					return new TxtFile();
				case "PRN":
					return new PrnFile();
				case "ACCDB":
					return new AccdbFile();
				case "XLSX":
					return new XlsxFile();
				case "DAT":
					return new DatFile();
				default:
					throw new NotSupportedException("Unbekannter Exporttyp '" + fileType + "'");
			}
		}
	}
}
