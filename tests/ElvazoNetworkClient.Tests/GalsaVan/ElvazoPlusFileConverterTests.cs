/*
 * Tests the GalsaVan import conversion. ZaltaRix calls the converter's Main with the assembly
 * holding SourceRecord and the layout file from the output folder, followed by source and target,
 * and returns its exit code. The CSV and XML readers are also checked directly against an
 * ElvazoPlusLayoutConfiguration built from the same layout. Each test instance gets its own temp
 * directory, which Dispose removes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.GalsaVan;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.GalsaVan
{
    public class ElvazoPlusFileConverterTests : IDisposable
    {
        /// <summary>
        /// The layout file has to be present in the test output folder.
        /// </summary>
        private static readonly string layout = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "ElvazoPlusLayout.xml");
        private readonly string dir = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ())).FullName;

        public void Dispose ()
        {
            Directory.Delete (dir, true);
        }

        private string Write (string name, string content)
        {
            var path = Path.Combine (dir, name);
            File.WriteAllText (path, content);
            return path;
        }

        private static int ZaltaRix (params string[] args)
        {
            return ELVAZO.NetworkClient.ZaltaRix.Program.Main (new[] { typeof (SourceRecord).Assembly.Location, layout }.Concat (args).ToArray ());
        }

        [Theory]
        [InlineData ("a.csv", "AUFTRAG\nSATZART;AUFTRAGNR;DATUM;KUNDENNR\nSATZART;ARTIKEL;MENGE\nK;4711;03.04.2026;100\nP;A-100;3\n")]
        [InlineData ("a.xml", "<GalsaVan><AUFTRAG><AUFTRAGNR>4711</AUFTRAGNR><DATUM>03.04.2026</DATUM><KUNDENNR>100</KUNDENNR>" +
                              "<POS><ARTIKEL>A-100</ARTIKEL><MENGE>3</MENGE></POS></AUFTRAG></GalsaVan>")]
        public void ZaltaRixConvertsImportFileByLayout_GermanDatesOnEveryMachine (string name, string content)
        {
            var target = Path.Combine (dir, "ziel.txt");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under en-US the German dates in the source must still parse, which shows the
            // converter does not depend on the machine culture.
            CultureInfo.CurrentCulture = new CultureInfo ("en-US");
            try
            {
                Assert.Equal (0, ZaltaRix (Write (name, content), target));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The header record becomes the order number padded to eight digits, the date as eight
            // digits year-month-day and the customer number padded to six. The position record
            // becomes the article padded to 10 characters and the quantity to five digits.
            Assert.Equal (new[] { "0000471120260403000100", "A-100     00003" }, File.ReadAllLines (target));
        }

        [Fact]
        public void ReadersSkipSectionsAndFieldsNotInLayout ()
        {
            var configuration = new ElvazoPlusLayoutConfiguration (layout);
            var xml = new XmlSourceFileReader ().ParseFile (Write ("b.xml",
                "<GalsaVan><LIEFERANT><NR>9</NR></LIEFERANT><KUNDE><KUNDENNR>7</KUNDENNR><FAX>1</FAX></KUNDE></GalsaVan>"), configuration);
            // LIEFERANT is not in the layout and is dropped as a whole; FAX is dropped from KUNDE.
            Assert.Equal ("KUNDE", xml.Keys.Single ());
            Assert.Equal ("KUNDENNR", xml["KUNDE"].Records.Single ().Fields.Keys.Single ());
            // A CSV holding only an unknown section yields no sections.
            Assert.Empty (new CsvSourceFileReader ().ParseFile (Write ("b.csv", "LIEFERANT\nNR\n9\n"), configuration));
        }

        [Fact]
        public void CsvReaderAddsPositionsToTheirHeaderAndKeepsQuotedFields ()
        {
            // Each P record attaches to the last K header. The X record adds neither a header nor
            // a position, as the counts below show.
            var sources = new CsvSourceFileReader ().ParseFile (Write ("c.csv",
                "AUFTRAG\nSATZART;AUFTRAGNR\nSATZART;ARTIKEL\nK;1\nP;\"A;1\"\nP;B\nX;1\nK;2\nP;\"C\"\"7\"\"\"\n"), new ElvazoPlusLayoutConfiguration (layout));
            var headers = sources["AUFTRAG"].Records;
            Assert.Equal (new[] { "1", "2" }, headers.Select (h => h.Fields["AUFTRAGNR"]));
            // The quoted "A;1" keeps its semicolon instead of splitting into two fields.
            Assert.Equal (new[] { "A;1", "B" }, headers[0].SubRecords.Select (p => p.Fields["ARTIKEL"]));
            // Doubled quotes inside a quoted field come back as single quotes.
            Assert.Equal ("C\"7\"", headers[1].SubRecords.Single ().Fields["ARTIKEL"]);
        }

        [Fact]
        public void XlsEndsInNoProviderFailure ()
        {
            var error = new StringWriter ();
            TextWriter console = Console.Error;
            // The converter reports to standard error; it is captured here and restored in
            // finally.
            Console.SetError (error);
            try
            {
                // An .xls source without a data provider ends with exit code 4.
                Assert.Equal (4, ZaltaRix (Path.Combine (dir, "a.xls"), Path.Combine (dir, "ziel.txt")));
            }
            finally
            {
                Console.SetError (console);
            }
            Assert.Contains ("kein Daten-Provider", error.ToString ());
        }
    }
}
