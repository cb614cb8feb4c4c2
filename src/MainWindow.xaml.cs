/*
 * Reads serial numbers from the text box, one per line, and adds one row per serial to a DataTable
 * shown in the grid. For each serial, a WarrantyImporter fetches a page and parses the ship date,
 * the warranty date and the model out of it. The dates come back as strings and are parsed again
 * here. The progress bar counts input lines, and queued dispatcher calls update the status label.
 * SetUpDatabase runs in the constructor before any query, because Rows.Add fills the columns by
 * position.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Data; 

namespace HP_Warranty_Reporter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public string strSerial = null;
        public string strInput = null;
        public string strResults = null;
        public DataTable dtDataSet = new DataTable();
        public MainWindow()
        {
            InitializeComponent();
            SetUpDatabase();
        }

        private async void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Rows.Clear keeps the columns, so a repeated query starts from an empty table with
            // the same layout.
            dtDataSet.Rows.Clear();
            // The button stays disabled until the loop ends, so a second click can't start another
            // loop over the same table.
            btnQuery.IsEnabled = false;
            pbarProgress.Value = 0;
            WarrantyImporter importer = new WarrantyImporter();
            char NewL = '\n';
            // Removing "\r" turns Windows line ends into plain "\n", so "A\r\nB" splits into "A"
            // and "B".
            string Input = txtSerial.Text.Replace("\r", "");
            string[] Returned = { "", "", "", "" };
            // Blank lines count too, because the bar advances for every line, not only for
            // serials. For example, "A\r\n\r\nB" gives a maximum of 3.
            pbarProgress.Maximum = txtSerial.Text.Split(NewL).Length;
            foreach (string Serial in Input.Split(NewL))
            {
                if (Serial != "")
                {
                    // The page is fetched off the UI thread, so the window and its progress bar stay live.
                    string page = "";
                    // This is the model text used when no dates are found. A fetch error replaces
                    // it with the error message.
                    string Missing = "No record found!";
                    try
                    {
                        page = await Task.Run(() => importer.HPFetch(Serial));
                    }
                    catch (Exception ex) when (ex is WebException || ex is IOException)
                    {
                        // The page could not be fetched: the row says why, and the query goes on.
                        Missing = ex.Message;
                    }
                    Console.WriteLine("Target: " + Serial);
                    // After a failed fetch the page is empty, so no dates match and both dates
                    // come back as 1 Jan 1900.
                    Returned = importer.parseHTMLHP(page, Serial);
                    DateTime SDate = DateTime.Parse(Returned[1]);
                    DateTime WDate = DateTime.Parse(Returned[2]);
                    // Both dates at 1 Jan 1900 is how the parser reports that it found no date.
                    // The model column then shows why.
                    if ((SDate == DateTime.Parse("01/01/1900")) && (WDate == DateTime.Parse("01/01/1900")))
                    { Returned[3] = Missing; }
                    // The values follow the column order set in SetUpDatabase: serial, ship date,
                    // warranty date, model.
                    dtDataSet.Rows.Add(Returned[0], SDate, WDate, Returned[3]);
                    // Queued updates run, in serial order, while the next page is fetched or once the
                    // handler returns.
                    Dispatcher.BeginInvoke(new queryDelegate(UpdateGui), Serial);
                }
                pbarProgress.Value += 1;
            }
            dgResults.ItemsSource = dtDataSet.DefaultView;
            btnQuery.IsEnabled = true;
        }

        void SetUpDatabase()
        {
            dtDataSet.Columns.Add("Serial", typeof(string));
            dtDataSet.Columns.Add("ShipedDate", typeof(DateTime));
            dtDataSet.Columns.Add("WarrantyDate", typeof(DateTime));
            dtDataSet.Columns.Add("Model", typeof(string));
        }

        public delegate void queryDelegate(string serial);
        private void UpdateGui(string serial)
        {
            // The label depends on whether the bar has reached Maximum at the moment the queued
            // call runs.
            if (pbarProgress.Value != pbarProgress.Maximum)
            {
                lblStatus.Content = "Targeting: " + serial;
            }
            else
            {
                lblStatus.Content = "Finished!";
            }
            dgResults.ItemsSource = dtDataSet.DefaultView;
        }


    }
}
