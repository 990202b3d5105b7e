/*
 * Tests conversion of the client's export source, a PCA header describing the columns followed by
 * PCD records, into CSV, XML, TXT, PRN, DAT and ACCDB targets. Run writes the source in code page
 * 1252, gets the target from TargetFileFactory, and calls Init before the fixed-position or the
 * tab-separated conversion. It reads the result only after the using block has disposed the
 * target, and normalises line endings. RunGerman switches the thread to de-DE for one run and
 * restores the old culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using ELVAZO.NetworkClient.FileMaker;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.FileMaker
{
    // Quelle wie der Client sie aus PCA (Kopf) und PCD (Sätze) schreibt: 4 Zeichen Kennung, dann Daten
    public class FileConverterTests
    {
        /// <summary>
        /// As the fixed-record test shows, each column takes four fields: start, width, type (A
        /// text, N number) and title. Positions 1 and 7 with width 6 split "Mü\"l   12.50" after
        /// the four-character id into "Mü\"l  " and " 12.50".
        /// </summary>
        private const string Head = "PCA\t1\t6\tA\tName\t7\t6\tN\tBetrag";

        private static string Run(string type, string variant, bool variable, params string[] lines)
        {
            // GetTempFileName creates both files empty; finally deletes them even when conversion
            // throws.
            string src = Path.GetTempFileName(), dst = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(src, lines, Encoding.GetEncoding(1252));
                using (ITargetFile target = TargetFileFactory.GetInstance(type))
                {
                    target.Init(dst, "PGM1", variant);
                    if (variable)
                        FileConverter.ConvertFileVariable(src, target);
                    else
                        FileConverter.ConvertFile(src, target);
                }
                // XML is read back as 1252, the encoding its declaration must name, and the others
                // with Encoding.Default. CRLF becomes LF so the expected strings hold on every
                // platform.
                return File.ReadAllText(dst, type == "xml" ? Encoding.GetEncoding(1252) : Encoding.Default).Replace("\r\n", "\n");
            }
            finally
            {
                File.Delete(src);
                File.Delete(dst);
            }
        }

        private static string RunGerman(bool variable, params string[] lines)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so 12.50, read invariantly, must come
            // out as 12,50.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { return Run("CSV", "@A", variable, lines); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void CsvFromFixedRecords()
        {
            // Feste Positionen; " wird zu ', Zahl invariant gelesen und in Landesformat geschrieben, kurzer Satz leer aufgefüllt
            string csv = RunGerman(false, Head, "PCD\tMü\"l   12.50", "PCD\tAB");
            // The short record "AB" lacks the number column and ends in an empty field after the
            // semicolon.
            Assert.Equal("\"Name\";\"Betrag\"\n\"Mü'l\";12,50\n\"AB\";\n", csv);
        }

        [Fact]
        public void CsvFromTabRecords()
        {
            // Variabel: am Tab getrennt, fehlende Spalten leer
            string csv = RunGerman(true, Head, "PCD\tMaier\t'1000.5", "PCD\tX");
            Assert.Equal("\"Name\";\"Betrag\"\n\"Maier\";1000,5\n\"X\";\n", csv);
        }

        [Fact]
        public void UnknownTypeIsRejected_AccessEndsInOwnMessage()
        {
            // An unknown type fails already in the factory; ACCDB fails only in Init.
            Assert.Throws<NotSupportedException>(() => TargetFileFactory.GetInstance("PDF"));
            // Ohne Access (kein COM): die eigene Meldung, die der Client anzeigt
            using (ITargetFile target = TargetFileFactory.GetInstance("ACCDB"))
            {
                Assert.Contains("Microsoft Access nicht installiert", Assert.Throws<NotSupportedException>(() => target.Init(Path.Combine(Path.GetTempPath(), "liste.accdb"), "PGM1", "@A")).Message);
            }
        }

        [Fact]
        public void XmlEscapesAndSkipsEmptyColumns()
        {
            // The trailing spaces leave column two empty, so no COLUMN02 element is written; &, <
            // and > are escaped in column one.
            string xml = Run("xml", "@A", false, Head, "PCD\tA&<>  ");
            Assert.Contains("<!DOCTYPE PGM1 [", xml);
            Assert.Contains("<LAYOUT>@A</LAYOUT>", xml);
            Assert.Contains("<RECORD>\n<COLUMN01>A&amp;&lt;&gt;</COLUMN01>\n</RECORD>\n</PGM1>", xml);
        }

        [Fact]
        public void XmlDeclarationMatchesItsBytes()
        {
            // Euro und typografische Anführungszeichen: ein Parser, der der Deklaration folgt, liest dieselben Zeichen
            string xml = Run("xml", "@A", false, Head, "PCD\t„5 €“");
            var doc = new XmlDocument();
            // Loading from bytes makes XmlDocument decode by the declaration, so a mismatched
            // encoding name would change the characters read.
            doc.Load(new MemoryStream(Encoding.GetEncoding(1252).GetBytes(xml)));
            Assert.Equal("„5 €“", doc.SelectSingleNode("/PGM1/RECORD/COLUMN01").InnerText);
        }

        [Fact]
        public void TxtPadsTextLeftNumbersRight()
        {
            // Each column is padded to its width of 6 with no separator: text left-aligned ("AB
            // "), numbers right-aligned ("    12").
            Assert.Equal("Name  Betrag\nAB        12\n", Run("TXT", "@A", true, Head, "PCD\tAB\t12"));
        }

        [Fact]
        public void PrnFramesColumns()
        {
            // PRN cuts "ABCDEFGH" to width 6 and frames the header and every row with border
            // lines.
            string sep = "+------+------+\n";
            Assert.Equal(sep + "|Name  |Betrag|\n" + sep + "|ABCDEF|    12|\n" + sep,
                Run("PRN", "@A", true, Head, "PCD\tABCDEFGH\t12"));
        }

        [Theory]
        [InlineData("@C", "X\nY          2\n")]
        [InlineData("@E", "XY          2")]
        [InlineData("@A", "X           Y          2")]
        public void DatHasNoHeaderAndVariantRules(string variant, string expected)
        {
            // @C: Zeilenumbruch und rechts gekürzt, @E: nur gekürzt, sonst feste Breite ohne Umbruch
            Assert.Equal(expected, Run("DAT", variant, true, Head, "PCD\tX", "PCD\tY\t2"));
        }
    }
}
