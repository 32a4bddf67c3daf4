/*
 * Asks for a single integer amount and posts it as a JSON body to the endpoint path in cmd, adding
 * reason and reference when they are set. The click handler checks the text, builds the body,
 * starts the POST without awaiting it and closes the window at once. The POST sends the stored
 * token as a Bearer header on every path except /user/Login, and it shows a message box if the
 * send or the status check fails.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;

namespace VALVAVO
{
    /// <summary>
    /// Logica di interazione per AmountWindow.xaml
    /// </summary>
    public partial class AmountWindow : Window
    {
        public string cmd;
        private string reason;
        private string reference;

        public AmountWindow(string cmd, string reason = "", string reference = "")
        {
            InitializeComponent();
            this.cmd = cmd;
            this.reason = reason;
            this.reference = reference;
            // The button shows the last path segment: a cmd of "/a/StartPayment" reads
            // "StartPayment", and a cmd with no slash is shown whole.
            StartOperation.Content = cmd.Split(("/")).Last();
        }

        private void StartOperation_Click(object sender, RoutedEventArgs e)
        {
            int amount = 0;
            try
            {
                // Empty, non-numeric or out-of-range text throws and ends in the catch, so no
                // request is sent.
                amount = Convert.ToInt32(Amount_Textbox.Text);
            } catch (Exception) {
                MessageBox.Show("Invalid amount");
                return;
            }
            JObject json = new JObject();
            json["amount"] = amount;
            // This is a substring match anywhere in the path, so any command whose path contains
            // StartPayment gets queueAllowed false.
            if (cmd.Contains("StartPayment")) {
                json["queueAllowed"] = false;
            }
            if (reason.Length > 0)
            {
                json["reason"] = reason;
            }
            if (reference.Length > 0)
            {
                // Only reference is trimmed; reason is sent exactly as it was passed in.
                json["reference"] = reference.Trim();
            }
            SolvanoSendAsync(cmd, json.ToString());
            this.Close();
        }

        // POST request
        private async void SolvanoSendAsync(string url, string msg = "")
        {
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = Solvano.CertificateGenerator.IsServerCertificate
            };
            HttpClient httpClient = new HttpClient(handler);

            if (msg == "")
            {
                msg = new JObject().ToString();
            }

            Solvano.Globals.GetLogger().WriteJSONRequest(Solvano.Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            HttpContent c = new StringContent(msg, Encoding.UTF8, "application/json");

            if (url != "/user/Login"){
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Solvano.Globals.GetToken());
            }

            string requestUrl = Solvano.Globals.GetAPIUrl() + url;
            try
            {
                (await httpClient.PostAsync(requestUrl, c)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Request failed: " + ex.Message);
            }
        }
    }
}
