/*
 * Fetches a page for a serial over HTTP and parses dates and a model string out of its text.
 * HPFetch reads the whole response body into one string. The parse methods take the earliest
 * date-like match as the ship date and the latest as the warranty date. They return a four-string
 * array: serial, ship date, warranty date and model. If no date matches, both dates come back as 1
 * Jan 1900. ModelSearch cuts the model text out between two marker strings.
 */
using System.Net;
using System.IO;
using System.Text;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Globalization;
namespace HP_Warranty_Reporter
{
    class WarrantyImporter
    {
        public string HPFetch(string Serial)
        {
            string URL = "http://h20000.www2.hp.com/bizsupport/TechSupport/WarrantyResults.jsp?country=US&sn=" + Serial;
            StringBuilder sb = new StringBuilder();

            byte[] buf = new byte[8192];

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            // The timeout is in milliseconds, so 1,000,000 is about 16.7 minutes.
            request.Timeout = 1000000;

            using HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using Stream resStream = response.GetResponseStream();

            string tempString = null;
            int count = 0;

            do
            {
                // Read returns 0 only at the end of the stream, which ends the loop. Each pass
                // appends only the count bytes actually read.
                count = resStream.Read(buf, 0, buf.Length);
                if (count != 0)
                {
                    // Encoding.ASCII turns every byte above 127 into '?'.
                    tempString = Encoding.ASCII.GetString(buf, 0, count);
                    sb.Append(tempString);
                }
            }
            while (count > 0);
            return sb.ToString();
        }

        public string[] parseHTMLDell(string HTML, string Serial)
        {
            // Wdate starts low and Sdate starts high, so the first match sets both. For example,
            // matches 3/5/2012 and 3/5/2015 give Sdate 2012 and Wdate 2015.
            DateTime Wdate = DateTime.Parse("1 Jan 1900");
            DateTime Sdate = DateTime.Parse("1 Jan 2099");
            DateTime date = new DateTime();

            string pattern = @"\d{1,2}/\d{1,2}/\d{4}";
            MatchCollection matches = Regex.Matches(HTML, pattern);
            for (int i = 0; i < matches.Count; i++)
            {
                date = DateTime.Parse(matches[i].ToString());
                if (Wdate < date) { Wdate = date; };
                if (Sdate > date) { Sdate = date; };
            }

            // With no matches, Sdate would stay at the 2099 start value. Resetting it makes both
            // dates 1 Jan 1900, which the caller treats as no record.
            if (Sdate == DateTime.Parse("1 Jan 2099")) { Sdate = DateTime.Parse("1 Jan 1900"); }
            string Model = ModelSearch(HTML, "System Type:", "<");

            string[] variables = new string[4];
            variables[0] = Serial;
            // ToString uses the current culture, and MainWindow reads the text back with
            // DateTime.Parse in that same culture.
            variables[1] = Sdate.ToString();
            variables[2] = Wdate.ToString();
            variables[3] = Model;
            return variables;
        }
        public string[] parseHTMLHP(string HTML, string Serial)
        {
            DateTime Wdate = DateTime.Parse("1 Jan 1900");
            DateTime Sdate = DateTime.Parse("1 Jan 2099");
            DateTime date = new DateTime();

            // Matches dates like "05 Mar 2012": a two-digit day, a word of up to four characters,
            // and a four-digit year. A match that is no date, such as "12 of 2013", is skipped.
            string pattern = @"\d{2} \w{1,4} \d{4}";
            MatchCollection matches = Regex.Matches(HTML, pattern);
            for (int i = 0; i < matches.Count; i++)
            {
                // The invariant culture reads English month names such as "Mar" no matter what
                // culture the machine uses.
                if (!DateTime.TryParse(matches[i].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) { continue; }
                Console.WriteLine(date);
                // Today's date is ignored.
                if (! (date == DateTime.Today))
                {
                    if (Wdate < date) { Wdate = date; };
                    if (Sdate > date) { Sdate = date; };
                }
                
            }

            // As in parseHTMLDell, the 2099 start value is turned into 1900 when no date was kept.
            if (Sdate == DateTime.Parse("1 Jan 2099")) { Sdate = DateTime.Parse("1 Jan 1900"); }
            string Model = ModelSearch(HTML, "Product description", "</td>");

            string[] variables = new string[4];
            variables[0] = Serial;
            variables[1] = Sdate.ToString();
            variables[2] = Wdate.ToString();
            variables[3] = Model;
            return variables;
        }

        /// <summary>
        /// Returns the text between the first par1 and the next par2 after it. If par1 is absent,
        /// IndexOf gives -1 and the search starts at par1.Length - 1. If par2 is not found,
        /// Substring gets a negative length and throws ArgumentOutOfRangeException.
        /// </summary>
        private static string OldModelSearch(string HTML, string par1, string par2)
        {
            int start = HTML.IndexOf(par1) + par1.Length;
            int end = HTML.IndexOf(par2, start);
            string model = HTML.Substring(start, end - start);
            return model;
        }

        private static string ModelSearch(string HTML, string Begin, string End)
        {
            Console.WriteLine("Model searching: " + Begin + " " + End);
            // The model text is taken from 39 characters past the end of Begin up to the next End;
            // it is empty where the page holds no Begin, or no End after it.
            // Changes to the page layout shift this offset.
            int found = HTML.IndexOf(Begin);
            int start = found+Begin.Length+39;
            // The || stops the search before start is used when Begin is missing or start is past
            // the end. A start equal to HTML.Length is allowed and makes IndexOf return -1.
            int end = (found < 0 || start > HTML.Length) ? -1 : HTML.IndexOf(End, start);
            if (end < 0) { return ""; }
            // Worked example: Begin found at index 100 with length 19 gives start 158. An End
            // found at 170 then yields the 12 characters from 158 to 169.
            string model = HTML.Substring(start, end - start);
            return model;
        }
    }
}
