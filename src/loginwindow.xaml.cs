/*
 * Posts a username and password, both trimmed, as JSON to the endpoint path in cmd. The
 * constructor builds one HttpClient with the certificate callback, and the window keeps it for its
 * whole life. The click handler builds the body, starts the unawaited send and closes the window.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;

namespace VALVAVO
{
    /// <summary>
    /// Logica di interazione per LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private HttpClient httpClient;
        public string cmd;

        public LoginWindow(string cmd)
        {
            InitializeComponent();
            
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = Solvano.CertificateGenerator.IsServerCertificate
            };
            httpClient = new HttpClient(handler);

            this.cmd = cmd;
        }

        private void StartLogin_Click(object sender, RoutedEventArgs e)
        {
            JObject json = new JObject();
            json["username"] = this.Login_Username.Text.Trim();
            // The password is read from a plain Text property and trimmed, so leading and trailing
            // spaces are never part of the credential.
            json["password"] = this.Login_Password.Text.Trim();
            SolvanoSendAsync(cmd, json.ToString());
            this.Close();
        }

        // POST request
        private async void SolvanoSendAsync(string url, string msg = "")
        {
            if (msg == "")
            {
                msg = new JObject().ToString();
            }

            // Only the URL is logged, and the credentials body is left out of the request log.
            Solvano.Globals.GetLogger().WriteJSONRequest(Solvano.Globals.GetAPIUrl() + url);
            HttpContent c = new StringContent(msg, Encoding.UTF8, "application/json");

            // A Bearer header is skipped only for /user/Login; any other path passed as cmd
            // carries the stored token.
            if (url != "/user/Login")
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Solvano.Globals.GetToken());
            }

            // Default headers stay on the shared client, so each send appends another Accept
            // value.
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            try
            {
                (await httpClient.PostAsync(Solvano.Globals.GetAPIUrl() + url, c)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Request failed: " + ex.Message);
            }
        }
    }
}
