/*
 * Asks for an account id and posts it as {"id": n} to the endpoint path given at construction. It
 * uses its own HTTP client, and the send is not awaited, so the window closes at once.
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
    /// Interação lógica para UserIdSearchWindow.xaml
    /// </summary>
    public partial class UserIdWindow : Window
    {
        public string cmd;
        HttpClient httpClient;

        public UserIdWindow(string cmd)
        {
            InitializeComponent();
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = CertificateGenerator.IsServerCertificate;
            httpClient = new HttpClient(handler);
            this.cmd = cmd;
            StartOperation.Content = cmd.Split("/").Last();
        }

        private void StartOperation_Click(object sender, RoutedEventArgs e)
        {
            int accountID;

            try
            {
                // Leading and trailing whitespace is accepted. Any other non-integer or
                // out-of-range text shows a message and sends nothing.
                accountID = Convert.ToInt32(Id_Textbox.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid amount");
                return;
            }

            var jsonObj = new JObject();
            jsonObj["id"] = accountID;

            SolvanoSendAsync(cmd, jsonObj.ToString());

            this.Close();
        }

        private async void SolvanoSendAsync(string url, string msg = "")
        {
            // An empty body is replaced by "{}".
            if (msg == "") msg = new JObject().ToString();
            Globals.GetLogger().WriteJSONRequest(Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            var stringContent = new StringContent(msg, Encoding.UTF8, "application/json");

            // The token is fetched on each send and stored on this client's default headers, so
            // later sends from the same window reuse it.
            if (url != "/user/Login") httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.GetToken());
            // A non-success status throws through EnsureSuccessStatusCode and is reported the same
            // way as a connection failure.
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
