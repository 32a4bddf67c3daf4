/*
 * Lets the user set levels for coins and notes that route to "recycle", then posts them as JSON to
 * the endpoint path in cmd, with reason and reference added when set. The constructor builds one
 * HttpClient that every send reuses, fills both selectors from the device's denomination list and
 * shows the caller's description. On click, the handler reads the items back from both selectors
 * and keeps those with a nonzero Selected_Amount. It then starts the unawaited POST and closes the
 * window.
 */
using VALVAVO.Solvano;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace VALVAVO
{
    /// <summary>
    /// Logica di interazione per DenominationsWindow.xaml
    /// </summary>
    public partial class DenominationsWindow : Window
    {
        public string cmd;
        public string selectorDescriptionText;
        /// <summary>
        /// This client is shared by every send, and each send replaces its Authorization header.
        /// </summary>
        private HttpClient httpClient;
        private string reason;
        private string reference;

        public DenominationsWindow(string cmd, string selectorDescriptionText, string reason = "", string reference = "")
        {
            InitializeComponent();
            this.cmd = cmd;
            this.reason = reason;
            this.reference = reference;

            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = CertificateGenerator.IsServerCertificate
            };
            httpClient = new HttpClient(handler);

            // Denominations of any other type or routing never reach the selectors, so they can
            // never be given a level.
            List<Denomination> coins = VALVAVO.Solvano.Globals.GetDevice().denominations.FindAll(n => n.Type == "coin" && n.Routing == "recycle");
            List<Denomination> notes = VALVAVO.Solvano.Globals.GetDevice().denominations.FindAll(n => n.Type == "note" && n.Routing == "recycle");
            Coins_Selector.ItemsSource = coins;
            Notes_Selector.ItemsSource = notes;

            StartOperation.Content = cmd.Split(("/")).Last();
            this.selectorDescriptionText= selectorDescriptionText;
            selectorDescription.Text = selectorDescriptionText;
        }

        private async void SolvanoSendAsync(string url, string msg = "")
        {
            // An empty msg is replaced with an empty JSON object, so the body is always valid
            // JSON.
            if (msg == "")
            {
                msg = new JObject().ToString();
            }

            Solvano.Globals.GetLogger().WriteJSONRequest(Solvano.Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            HttpContent c = new StringContent(msg, Encoding.UTF8, "application/json");

            if (url != "/user/Login")
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", VALVAVO.Solvano.Globals.GetToken());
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

        private void StartOperation_Click(object sender, RoutedEventArgs e)
        {
            // The items from both selectors are copied out so they can be walked as one list, with
            // coins before notes.
            Denomination[] coins = new Denomination[Coins_Selector.Items.Count];
            Denomination[] notes = new Denomination[Notes_Selector.Items.Count];
            Coins_Selector.Items.CopyTo(coins, 0);
            Notes_Selector.Items.CopyTo(notes, 0);

            List<Denomination> all_denom = new List<Denomination>(coins);
            all_denom.AddRange(new List<Denomination>(notes));

            JArray denominations = new JArray();

            foreach (Denomination d in all_denom)
            {
                // A zero level drops the denomination from the body; if every level is zero,
                // denominations is sent as an empty array. Example: a coin of value 50 set to 4
                // becomes {"value":50,"currency":...,"level":4,"type":"coin"}.
                if (d.Selected_Amount != 0)
                {
                    JObject json_denom = new JObject();
                    json_denom["value"] = d.Value;
                    json_denom["currency"] = d.Currency;
                    json_denom["level"] = d.Selected_Amount;
                    json_denom["type"] = d.Type;
                    denominations.Add(json_denom);
                }
            }

            JObject json = new JObject();
            // Reason and reference are left out when empty, and only reference is trimmed.
            if (reason.Length > 0)
            {
                json["reason"] = reason;
            }
            if (reference.Length > 0)
            {
                json["reference"] = reference.Trim();
            }
            // Denominations is always set, so the endpoint gets the key even when the array is
            // empty.
            json["denominations"] = denominations;
            SolvanoSendAsync(cmd, json.ToString());
            this.Close();
        }
    }
}
