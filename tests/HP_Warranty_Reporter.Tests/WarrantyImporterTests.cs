using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace HP_Warranty_Reporter.Tests
{
    public class WarrantyImporterTests
    {
        private static readonly DateTime NoDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// A query as btnQuery_Click joins it: HPFetch through the stand-in HP server, then parseHTMLHP.
        /// </summary>
        [Fact]
        public void QueryReadsShipDateWarrantyDateAndModelFromTheHpPage()
        {
            TcpListener server = HpWarrantyServer.Program.Start(0, Path.Combine(AppContext.BaseDirectory, "warranties.csv"));
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://" + server.LocalEndpoint);
                WarrantyImporter importer = new WarrantyImporter();

                string[] found = importer.parseHTMLHP(importer.HPFetch("CNU2145XYZ"), "CNU2145XYZ");
                Assert.Equal("CNU2145XYZ", found[0]);
                Assert.Equal(new DateTime(2012, 3, 5), DateTime.Parse(found[1]));
                Assert.Equal(new DateTime(2015, 3, 4), DateTime.Parse(found[2]));
                Assert.Equal("HP EliteBook 8460p Notebook PC", found[3]);

                string[] unknown = importer.parseHTMLHP(importer.HPFetch("NOSUCH0000"), "NOSUCH0000");
                Assert.Equal(NoDate, DateTime.Parse(unknown[1]));
                Assert.Equal(NoDate, DateTime.Parse(unknown[2]));

                // A page with no product description, whose only date-like text is no date.
                string[] bare = importer.parseHTMLHP("<html><body>Serial 12 of 2013 not found</body></html>", "NOSUCH0000");
                Assert.Equal(NoDate, DateTime.Parse(bare[1]));
                Assert.Equal("", bare[3]);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A machine still under warranty: the end date after today is the warranty date, today's is ignored.
        /// </summary>
        [Fact]
        public void HpWarrantyDateIsTheLatestDateEvenAfterToday()
        {
            DateTime end = DateTime.Today.AddYears(2);
            string html = "<td>14 Jun 2011</td><td>" + DateTime.Today.ToString("dd MMM yyyy") + "</td><td>" +
                end.ToString("dd MMM yyyy") + "</td><td>Product description" + new string(' ', 39) + "HP ProBook</td>";

            string[] found = new WarrantyImporter().parseHTMLHP(html, "5CB1234XYZ");
            Assert.Equal(new DateTime(2011, 6, 14), DateTime.Parse(found[1]));
            Assert.Equal(end, DateTime.Parse(found[2]));
        }

        /// <summary>
        /// The earliest and latest M/d/yyyy dates of a Dell page and its model.
        /// </summary>
        [Fact]
        public void DellPageGivesEarliestDateLatestDateAndModel()
        {
            string html = "<td>System Type:" + new string(' ', 39) + "OptiPlex 790</td>" +
                "<td>3/14/2011</td><td>12/1/2013</td><td>7/4/2012</td>";

            string[] found = new WarrantyImporter().parseHTMLDell(html, "7XK2Q1S");
            Assert.Equal("7XK2Q1S", found[0]);
            Assert.Equal(new DateTime(2011, 3, 14), DateTime.Parse(found[1]));
            Assert.Equal(new DateTime(2013, 12, 1), DateTime.Parse(found[2]));
            Assert.Equal("OptiPlex 790", found[3]);
        }

        /// <summary>
        /// A Dell page with no date gives both dates at 1 Jan 1900, which the caller reads as no record.
        /// </summary>
        [Fact]
        public void DellPageWithoutDatesGivesTheNoRecordSentinel()
        {
            string html = "<td>System Type:" + new string(' ', 39) + "OptiPlex 790</td>";

            string[] found = new WarrantyImporter().parseHTMLDell(html, "7XK2Q1S");
            Assert.Equal(NoDate, DateTime.Parse(found[1]));
            Assert.Equal(NoDate, DateTime.Parse(found[2]));
        }
    }
}
