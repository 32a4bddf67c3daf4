/*
 * Drives a payment screen: it builds one button for each distinct coin and note value the device
 * reports, and a click passes that value to Insert_Cash on the device. The constructor that takes
 * StartPayment also decides whether to show the tips overlay, the external cancel button and a
 * custom message. The parameterless constructor only builds the buttons. A tip button hides the
 * overlay, writes a rounded tip onto the device's ActiveTransaction and logs it. Cancel posts the
 * cancel_payment command through the same Bearer-token POST as the other windows.
 */
using VALVAVO.API.Content;
using VALVAVO.Solvano;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALVAVO
{
    /// <summary>
    /// Logica di interazione per PaymentWindow.xaml
    /// </summary>
    public partial class PaymentWindow : Window
    {
        private StartPayment payment_data;

        public PaymentWindow(StartPayment paymentInfo)
        {
            InitializeComponent();
            payment_data = paymentInfo;
            PopulateButtons();
            // The overlay is set only when no tip amount came in; if TipsAmount is already
            // positive, the overlay and the starting amount are left untouched.
            if (paymentInfo.TipsAmount <= 0)
            {
                tipsOverlay.Visibility = paymentInfo.TipsEnabled ? Visibility.Visible : Visibility.Hidden;
                tips_starting_amount.Content = Globals.FormatCurrency(paymentInfo.Amount, Globals.SelectedCurrency);
                
            }
            // Collapsed, unlike Hidden, also gives up the button's layout space.
            externalCancelBtn.Visibility = paymentInfo.AllowExternalCancel ? Visibility.Visible : Visibility.Collapsed;
            // A null or empty message collapses the text block instead of leaving an empty gap.
            if (paymentInfo.CustomDisplayMessage != null && paymentInfo.CustomDisplayMessage.Length > 0)
            {
                this.customDisplayMessageText.Text = paymentInfo.CustomDisplayMessage;
                this.customDisplayMessageText.Visibility = Visibility.Visible;
            }
            else
            {
                this.customDisplayMessageText.Visibility = Visibility.Collapsed;
            }
        }

        public PaymentWindow()
        {
            InitializeComponent();
            PopulateButtons();
        }

        private void PopulateButtons()
        {
            var device = VALVAVO.Solvano.Globals.GetDevice();
            string currency = VALVAVO.Solvano.Globals.SelectedCurrency;

            // Distinct stops a value listed in several entries from making duplicate buttons, and
            // OrderBy lays the buttons out from smallest to largest.
            var coinValues = device.denominations
                .Where(d => d.Type == "coin")
                .Select(d => d.Value)
                .Distinct()
                .OrderBy(v => v);

            var noteValues = device.denominations
                .Where(d => d.Type == "note")
                .Select(d => d.Value)
                .Distinct()
                .OrderBy(v => v);

            // FindResource throws if either style key is missing from the resources it can reach.
            var coinStyle = (Style)FindResource("DenomCoinButton");
            var noteStyle = (Style)FindResource("DenomNoteButton");

            foreach (int value in coinValues)
            {
                CoinsPanel.Children.Add(CreateDenomButton(value, currency, coinStyle));
            }

            foreach (int value in noteValues)
            {
                NotesPanel.Children.Add(CreateDenomButton(value, currency, noteStyle));
            }
        }

        private Button CreateDenomButton(int value, string currency, Style style)
        {
            var btn = new Button();
            btn.Content = Globals.FormatCurrency(value, currency);
            // Tag holds the raw integer that the click handler reads back, apart from the
            // formatted label.
            btn.Tag = value;
            btn.Style = style;
            btn.Click += Payment_Button_Click;
            return btn;
        }

        private void Payment_Button_Click(object sender, RoutedEventArgs e)
        {
            int value = Convert.ToInt32((sender as Button).Tag);

            Globals.GetDevice().Insert_Cash(value);
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove(); // allow window drag operation
        }

        private void externalCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            VALVAVO.Solvano.Commands commands = new VALVAVO.Solvano.Commands();
            SolvanoSendAsync(commands.cancel_payment);
        }

        private async void SolvanoSendAsync(string url, string msg = "")
        {
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = CertificateGenerator.IsServerCertificate
            };
            HttpClient httpClient = new HttpClient(handler);

            if (msg == "")
            {
                msg = new JObject().ToString();
            }

            Solvano.Globals.GetLogger().WriteJSONRequest(Solvano.Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            HttpContent c = new StringContent(msg, System.Text.Encoding.UTF8, "application/json");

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

        // Click methods for the tip buttons

        private void tip_5_Click(object sender, RoutedEventArgs e)
        {
            RestartPayment(5);
        }

        private void tip_10_Click(object sender, RoutedEventArgs e)
        {
            RestartPayment(10);
        }

        private void tip_15_Click(object sender, RoutedEventArgs e)
        {
            RestartPayment(15);
        }

        private void RestartPayment(int mancia)
        {
            Solvano.Transaction t = Solvano.Globals.GetDevice().ActiveTransaction;
            tipsOverlay.Visibility = Visibility.Hidden;
            // The smallest positive value of any type sets the rounding step; if there are no
            // positive entries, DefaultIfEmpty makes the step 1.
            int smallest_denom = Solvano.Globals.GetDevice().denominations
                .Where(d => d.Value > 0)
                .Select(d => d.Value)
                .DefaultIfEmpty(1)
                .Min();
            // Example: Requested 1234 at 10 with a step of 5 gives 12340 / 500 = 24.68. That
            // rounds to 25, so TipsAmount = 125.
            decimal manciaFinale = (decimal)t.Requested * mancia / (100m * smallest_denom);
            // AwayFromZero sends an exact half up, so 24.5 steps becomes 25 steps.
            t.TipsAmount = (int)Math.Round(manciaFinale, MidpointRounding.AwayFromZero) * smallest_denom;
            t.TipsPercentage = mancia;
            Globals.GetLogger().WriteActiveTransaction();
        }

        private void no_tip_Click(object sender, RoutedEventArgs e)
        {
            // Declining only hides the overlay and leaves the transaction's tip fields unchanged.
            tipsOverlay.Visibility = Visibility.Hidden;
        }
    }
}
