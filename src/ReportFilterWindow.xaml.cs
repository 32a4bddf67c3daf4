/*
 * Collects a user id, a date range and a set of operation flags, then posts them as JSON to the
 * endpoint path given at construction. The constructor builds its own HTTP client and sets the
 * range to today by default. The click handler validates the id, builds the body, starts the send
 * and closes the window at once, so the request finishes, and reports any error, after the window
 * is gone.
 */
using VALVAVO.Solvano;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VALVAVO
{
    /// <summary>
    /// Interação lógica para ReportFilterWindow.xaml
    /// </summary>
    public partial class ReportFilterWindow : Window
    {
        public string cmd;
        HttpClient httpClient;

        public ReportFilterWindow(string cmd)
        {
            InitializeComponent();
            
            var handler = new HttpClientHandler();
            // The handler's certificate check is delegated to
            // CertificateGenerator.IsServerCertificate.
            handler.ServerCertificateCustomValidationCallback = CertificateGenerator.IsServerCertificate;
            httpClient = new HttpClient(handler);
            
            this.cmd = cmd;
            // The button shows the last path segment, e.g. "/report/daily" gives "daily".
            StartOperation.Content = cmd.Split("/").Last();

            var dtNow = DateTime.Now;

            // These are the local start and end of today, to the second. ToString uses the current
            // culture, and that text is what gets sent unless the user edits it.
            var dtStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
            var dtEnd = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 23, 59, 59);

            dateFrom.Text = dtStart.ToString();
            dateTo.Text = dtEnd.ToString();
        }

        private void StartOperation_Click(object sender, RoutedEventArgs e)
        {
            var jsonObj = new JObject();

            try
            {
                // Empty, non-numeric or out-of-range text throws here, shows a message and stops
                // the send.
                jsonObj["userId"] = Convert.ToInt32(Id_Textbox.Text.Trim());
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid user id");
                return;
            }
            jsonObj["startTime"] = dateFrom.Text.Trim();
            jsonObj["endTime"] = dateTo.Text.Trim();


            var jsonOperations = new JObject();
            // An indeterminate checkbox yields null, which is sent as false.
            jsonOperations["refill"] = op_refill.IsChecked ?? false;
            jsonOperations["withdrawal"] = op_withdrawal.IsChecked ?? false;
            jsonOperations["payment"] = op_payment.IsChecked ?? false;
            jsonOperations["empty"] = op_empty.IsChecked ?? false;
            jsonOperations["empty_coins"] = op_empty_coins.IsChecked ?? false;
            jsonOperations["empty_notes"] = op_empty_notes.IsChecked ?? false;
            jsonOperations["float"] = op_float.IsChecked ?? false;
            jsonOperations["float_Coins"] = op_float_coins.IsChecked ?? false;
            jsonOperations["float_notes"] = op_float_notes.IsChecked ?? false;
            jsonOperations["cashbox"] = op_cashbox.IsChecked ?? false;
            jsonOperations["cashbox_coins"] = op_coins.IsChecked ?? false;
            jsonOperations["cashbox_notes"] = op_notes.IsChecked ?? false;
            jsonOperations["withdrawal_denominations"] = op_withdrawal_denominations.IsChecked ?? false;
            jsonOperations["change_denominations"] = op_change_denominations.IsChecked ?? false;
            jsonOperations["correct_level"] = op_correct_level.IsChecked ?? false;
            jsonOperations["deposit"] = op_deposit.IsChecked ?? false;
            jsonOperations["register_closure"] = op_register_closure.IsChecked ?? false;

            jsonObj["operations"] = jsonOperations;
            // Not awaited: Close runs at once while the request is still in flight.
            SolvanoSendAsync(cmd, jsonObj.ToString());
            Close();
        }

        private async void SolvanoSendAsync(string url, string msg = "")
        {
            // An empty body becomes the JSON "{}".
            if (msg == "") msg = new JObject().ToString();
            Globals.GetLogger().WriteJSONRequest(Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            var stringContent = new StringContent(msg, Encoding.UTF8, "application/json");

            // The bearer token is read at send time and set on the client's default headers, for
            // every path except "/user/Login".
            if (url != "/user/Login") httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.GetToken());
            // A non-success status throws just like a network error, and both end in a message
            // box. The response body is ignored.
            try
            {
                (await httpClient.PostAsync(Globals.GetAPIUrl() + url, stringContent)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Request failed: " + ex.Message);
            }
        }
    }
}
