// Stand-in for HP's warranty results page (WarrantyResults.jsp on h20000.www2.hp.com), which cannot
// be reached from here. The program reaches it as its HTTP proxy, so it answers whatever host a
// request names; it looks the sn= serial up in warranties.csv beside it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace HpWarrantyServer
{
    public static class Program
    {
        // 39 characters lie between "Product description" and the model, where parseHTMLHP looks for it.
        private const string Page =
            "<html><head><title>Warranty Results</title></head><body>\r\n" +
            "<table>\r\n" +
            "<tr><td>Serial number</td><td>{0}</td></tr>\r\n" +
            "<tr><td>Date of check</td><td>{1}</td></tr>\r\n" +
            "<tr><td>Product description</td>\r\n  <td class=\"value\" colspan=\"2\">{2}</td></tr>\r\n" +
            "<tr><td>Ship date</td><td>{3}</td></tr>\r\n" +
            "<tr><td>Warranty end date</td><td>{4}</td></tr>\r\n" +
            "</table></body></html>\r\n";

        /// <summary>
        /// Serves on 127.0.0.1, on the port given first (8089 when none is given), until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            TcpListener listener = Start(port, Path.Combine(AppContext.BaseDirectory, "warranties.csv"));
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers on a background thread and returns the listener; port 0 picks a free one.
        /// </summary>
        public static TcpListener Start(int port, string dataFile)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() => Serve(listener, dataFile));
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(TcpListener listener, string dataFile)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string target = reader.ReadLine().Split(' ')[1];
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    byte[] body = Encoding.ASCII.GetBytes(Render(target, dataFile));
                    string head = "HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length +
                        "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    stream.Write(body);
                }
            }
        }

        /// <summary>
        /// The results page for the target's serial; an unknown serial gets the table with no record in it.
        /// </summary>
        private static string Render(string target, string dataFile)
        {
            Uri uri = new Uri(new Uri("http://localhost/"), target);
            string serial = HttpUtility.ParseQueryString(uri.Query)["sn"] ?? "";
            string[] row = File.ReadLines(dataFile).Select(line => line.Split(','))
                .FirstOrDefault(fields => fields[0] == serial) ?? new[] { serial, "", "", "" };
            string today = DateTime.Today.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
            return string.Format(Page, serial, today, row[1], PageDate(row[2]), PageDate(row[3]));
        }

        private static string PageDate(string isoDate)
        {
            if (isoDate == "")
            {
                return "";
            }
            return DateTime.ParseExact(isoDate, "yyyy-MM-dd", CultureInfo.InvariantCulture)
                .ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        }
    }
}
