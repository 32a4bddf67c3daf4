/*
 * Drives a cash-device simulator's main control window: each button either posts a JSON request to
 * the local API at Globals.GetAPIUrl() through one shared HttpClient, or opens a separate input
 * window that gets the endpoint path from Solvano.Commands. On load, it fills the device's
 * TransactionReport with 100 generated transactions, closes an "initializing" transaction and
 * leaves an "idle" one active. Several controls change Globals or the device directly instead of
 * going through HTTP: the dispense outcome mode, the dispense delay, the door flag and the
 * small-coin toggle. Closing the window asks for confirmation, then detaches from the logger,
 * disposes the client and stops the Solvano service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VALVAVO.Solvano;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;
using Environment = System.Environment;
using HttpClientHandler = System.Net.Http.HttpClientHandler;

namespace VALVAVO
{
    public partial class ActiveWindow : Window
    {
        
        /// <summary>
        /// Source of the endpoint path strings; each one is appended to Globals.GetAPIUrl() or
        /// passed to a child window.
        /// </summary>
        private Solvano.Commands cmd = new Solvano.Commands();
        /// <summary>
        /// Created once in the constructor and reused by every request; it is disposed only when
        /// the window closes after the user confirms exit.
        /// </summary>
        private HttpClient httpClient;

        // Operations of the generated transaction history
        private string[] operations = {"refill", "withdrawal", "payment", "cashbox", "change", "payment", "payment", "payment", "payment", "payment"};

        public ActiveWindow()
        {
            InitializeComponent();
            // Server certificates are judged by CertificateGenerator.IsServerCertificate instead
            // of the default chain check, so the client can reach the simulator's own HTTPS
            // endpoint.
            HttpClientHandler handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = CertificateGenerator.IsServerCertificate;
            httpClient = new HttpClient(handler);
        }
        
        /// <summary>
        /// Appends 100 synthetic transactions to the device report; each gets amounts that fit its
        /// operation, denomination breakdowns and a snapshot of the current device levels.
        /// </summary>
        private void GenerateRandomTransactionHistory()
        {
            var rnd = new Random();
            for (var i = 0; i < 100; i++)
            {
                // Random.Next's upper bound is exclusive, so idx runs from 0 to 8 over the
                // ten-entry array; the repeated "payment" entries make payments the most frequent
                // pick.
                var idx = rnd.Next(operations.Count() -1 );
                var operation = operations[idx];
                int requested = 0;
                int inserted = 0;
                int dispensed = 0;
                int notDispensed = 0;
                
                if (operation == "refill")
                {
                    // Rounds to a multiple of 10 in 0..25000; for example, 12345 gives 1234.5,
                    // which Math.Round's default to-even rule turns into 1234, so the result is
                    // 12340.
                    inserted = (int) Math.Round(rnd.Next(25000) / 10d) * 10;
                    requested = 0;
                    dispensed = 0;
                    notDispensed = 0;
                }
                
                if (operation == "withdrawal")
                {
                    requested = rnd.Next(15000);
                    // When i is a multiple of 12 (0, 12, ... 96) and the operation is a
                    // withdrawal, part of the amount is held back; for example, requested 1000 and
                    // Next giving 357 holds back 350, so dispensed is 650 and notDispensed is 350.
                    // With requested 0, Next(0) returns 0.
                    dispensed = i % 12 == 0 ? requested - rnd.Next(requested) / 10 * 10 : requested; // 1 transaction with not dispensed amount
                    inserted = 0;
                    notDispensed = requested - dispensed;
                }

                if (operation == "payment")
                {
                    requested = (int) Math.Round(rnd.Next(10000) / 10d) * 10;
                    // The overpayment is 500..10000 in steps of 10, so inserted always exceeds
                    // requested by at least 500.
                    inserted = requested +  (int) Math.Round(rnd.Next(500, 10000) / 10d) * 10;
                    // When i is a multiple of 14, no change is returned, and the next line then
                    // records the whole overpayment as notDispensed; otherwise notDispensed is 0.
                    dispensed = i % 14 == 0 ? 0 : inserted - requested; // 1 transaction with 0 tips
                    notDispensed = inserted - requested - dispensed;
                }
                
                if (operation == "change")
                {
                    requested = (int) Math.Round(rnd.Next(10000) / 10d) * 10;
                    inserted = requested;
                    dispensed = requested;
                    notDispensed = 0;
                }
                
                if (operation == "cashbox")
                {
                    // Cashbox amounts get the widest range, 0..100000 in steps of 10, and are all
                    // recorded as dispensed.
                    requested = (int) Math.Round(rnd.Next(100000) / 10d) * 10;
                    inserted = 0;
                    dispensed = requested;
                    notDispensed = 0;
                }
                
                
                
                // Transactions built here carry the generated amounts directly, unlike the
                // one-argument constructor used in Window_Loaded.
                var tr = new VALVAVO.Solvano.Transaction(operation, "Simulator example operation", "", requested, inserted, dispensed, notDispensed, 0, false);

                if (inserted > 0)
                {
                    // Inserted money is always broken down against the "recycle" denominations,
                    // whatever the operation.
                    tr.denominations_inserted.AddRange(RandomDenominationBreakdown(inserted, "recycle"));
                }
                
                if (dispensed > 0)
                {
                    // Only cashbox operations draw from the "cashbox" routing; every other
                    // dispense uses "recycle".
                    tr.denominations_dispensed.AddRange(RandomDenominationBreakdown(dispensed, operation == "cashbox" ? "cashbox" : "recycle"));
                }
                
                
                // Each transaction's end snapshot copies the device's current levels at generation
                // time, so all 100 transactions carry the same levels and they do not add up over
                // the history.
                foreach (var denom in Globals.GetDevice().denominations)
                {
                    tr.EndSnapshot.Add(new EndSnapshotEntry{Value = denom.Value, Currency = denom.Currency, Count = denom.Level, Unit = denom.Type, Routing = denom.Routing});
                
                }

                Globals.GetDevice().TransactionReport.Add(tr);
            }

            
        }

        /// <summary>
        /// Greedy split, despite the name: denominations with the given routing are taken from
        /// largest to smallest, each taking as many units as fit in what is left. For example, 3780
        /// with values 2000, 1000, 500 and 200 gives one of each and leaves 80 that no entry
        /// covers. Any such remainder is not returned, and an empty list comes back when nothing
        /// fits or no denomination has that routing.
        /// </summary>
        private List<Denomination> RandomDenominationBreakdown(int amount, string routing)
        {
            var breakdown = new List<Denomination>();

            // Obtener los denominations ordenados de mayor a menor
            var denoms = Globals.GetDevice().denominations
                .Where(d => d.Routing == routing)
                .OrderByDescending(d => d.Value)
                .ToList();

            int remaining = amount;

            foreach (var denom in denoms)
            {
                if (remaining <= 0)
                    break;

                // Integer division gives the number of whole units of this value that fit in the
                // remaining amount.
                int count = remaining / denom.Value;

                if (count > 0)
                {
                    // The new entry's level holds the unit count used in this breakdown, not the
                    // device's stock; the other fields are copied from the device denomination.
                    breakdown.Add(new Denomination(
                        value: denom.Value,
                        currency: denom.Currency,
                        type: denom.Type,
                        level: count,
                        float_level: denom.Float_Level,
                        max_level: denom.Max_Level,
                        enabled: denom.Status,
                        routing: denom.Routing
                    ));

                    remaining -= count * denom.Value;
                }
            }
            
            return breakdown;
        }
        


        /// <summary>
        /// The history must exist before the initializing transaction is closed, so that this close
        /// comes after the generated entries.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            GenerateRandomTransactionHistory();
            Transaction clearTransaction = new Transaction("initializing");
            Globals.GetDevice().ActiveTransaction = clearTransaction;
            // A throwaway transaction is made active and closed at once; after that, an "idle"
            // transaction replaces it as the active one.
            clearTransaction.CloseTransaction();
            this.Title += " Listening on: " + Globals.GetAPIUrl();
            // Assigning Text raises TextChanged, which parses the value and stores it back through
            // SetDispenseDelay.
            Out_Timer_Textbox.Text = Globals.GetDispenseDelay().ToString();
            // The 1-cent toggle is shown only for EUR, which matches the currency guard in
            // Enable_1_Cent_Click.
            var visibility = Globals.SelectedCurrency == "EUR" ? Visibility.Visible : Visibility.Collapsed;
            Enable_1_Cent_Label.Visibility = visibility;
            Enable_1_Cent.Visibility = visibility;
             
            Globals.GetDevice().ActiveTransaction = new Transaction("idle");
        }

        private void Withdrawal_Button_Click(object sender, RoutedEventArgs e)
        {
            // Withdrawals need an amount first, so the endpoint goes to a non-modal AmountWindow
            // and nothing is sent from here.
            var amountWindow = new AmountWindow(cmd.start_withdrawal);
            amountWindow.Show();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
            if (MessageBox.Show("Do you want to exit?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {

                foreach(ProcessThread pt in 
                    Process.GetCurrentProcess().Threads)
                {
                    pt.Dispose();
                }
                

                // The logger's reference to this window is cleared before the HTTP client is
                // disposed and the service is stopped.
                Globals.GetLogger().activeWindow = null;
                httpClient.Dispose();
                ((App)Application.Current).StopSolvano();
            }
            // This is to cancel the current window close event when prompt is clicked on No.
            else
            {
                // Answering No cancels the close, so the window and its client stay in use.
                e.Cancel = true;
            }
        }

        private void Transaction_Button_Click(object sender, RoutedEventArgs e)
        {
            var amountWindow = new AmountWindow(cmd.start_payment);
            amountWindow.Show();
        }

        private void Cancel_Transaction_Button_Click(object sender, RoutedEventArgs e)
        {
            // Sent with an empty body, which SolvanoSendAsync turns into "{}".
            SolvanoSendAsync(cmd.cancel_payment);
        }
        private void Commit_Transaction_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.commit_payment);
        }

        private void Refill_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_refill);
        }
        private void Stop_Refill_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.stop_refill);
        }
        
        private void Empty_All_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_all);
        }
        private void Empty_Coins_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_coins);
        }
        private void Empty_Notes_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_notes);
        }
        
        private void Float_All_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_float_all);
        }
        private void Float_Coins_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_float_coins);
        }
        private void Float_Notes_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_float_notes);
        }

        private void Empty_Cashbox_All_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_cashbox_all);
        }

        private void Empty_Cashbox_All_Coins_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_cashbox_coins );
        }

        private void Empty_Cashbox_All_Notes_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_empty_cashbox_notes);
        }

        private void Withdrawal_Denominations_Button_Click(object sender, RoutedEventArgs e)
        {
            // Withdrawal and change by denomination use the same DenominationsWindow; only the
            // endpoint differs.
            var denominationWindow = new DenominationsWindow(cmd.start_withdrawal_denominations, "Denominations to dispense");
            denominationWindow.Show();
        }
        
        private void Change_Button_Click(object sender, RoutedEventArgs e)
        {
            var denominationWindow = new DenominationsWindow(cmd.start_change_denominations, "Denominations to dispense");
            denominationWindow.Show();
        }
        private void Cancel_Change_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.cancel_change);
        }

        private void Login_Button_Click(object sender, RoutedEventArgs e)
        {
            var loginWindow = new LoginWindow(cmd.user_login);
            loginWindow.Show();
        }
        
        

        private void Clear_Requests_Click(object sender, RoutedEventArgs e)
        {
            // Empties only the on-screen request log; the log file is left as it is.
            Client_Request.Clear();
        }
        
        private void Clear_Responses_Click(object sender, RoutedEventArgs e)
        {
            Server_Response.Clear();
        }

        private void All_Dispensed_Checked(object sender, RoutedEventArgs routedEventArgs)
        {
            // The radio buttons choose the outcome mode that Globals uses for later dispenses:
            // all, partial, none or device error.
            Globals.SetDispenseOutput(DispenseOutput.ALL);
        }
        
        private void Partial_Dispensed_Checked(object sender, RoutedEventArgs routedEventArgs)
        {
            Globals.SetDispenseOutput(DispenseOutput.PARTIAL);
        }
        
        private void Not_Dispensed_Checked(object sender, RoutedEventArgs routedEventArgs)
        {
            Globals.SetDispenseOutput(DispenseOutput.NONE);
        }

        /// <summary>
        /// Fire-and-forget sender: the button handlers do not wait for it, the response body is
        /// never read, and only a non-success status or a transport error is reported, through a
        /// message box. An empty msg becomes the JSON "{}".
        /// </summary>
        private async void SolvanoSendAsync(string url, string msg = "")
        {
            if (msg == "")
            {
                msg = new JObject().ToString();
            }

            // The request is logged before it is sent, so it shows up even when the post fails.
            Globals.GetLogger().WriteJSONRequest(Globals.GetAPIUrl() + url + Environment.NewLine + msg);
            var content = new System.Net.Http.StringContent(msg, Encoding.UTF8, "application/json");
            if (url != "/user/Login")
            {
                // The bearer header is set on the shared client's defaults and refreshed from
                // Globals.GetToken() on each non-login call, so it persists on the client between
                // requests and a renewed token is used from then on.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.GetToken());
            }
            try
            {
                (await httpClient.PostAsync(Globals.GetAPIUrl() + url, content)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // EnsureSuccessStatusCode throws for non-2xx replies, so HTTP errors and
                // connection failures both end up here.
                MessageBox.Show("Request failed: " + ex.Message);
            }
        }

        private void Set_Float_Coins_Button_Click(object sender, RoutedEventArgs e)
        {
            // The float and max level windows share one prompt for coins and for notes; the
            // endpoint chooses which group is updated.
            var denominationWindow = new DenominationsWindow(cmd.set_float_level_coins, "Insert float level for each denomination");
            denominationWindow.Show();
        }
        
        private void Set_Float_Notes_Button_Click(object sender, RoutedEventArgs e)
        {
            var denominationWindow = new DenominationsWindow(cmd.set_float_level_notes, "Insert float level for each denomination");
            denominationWindow.Show();
        }
        
        private void Set_Max_Coins_Button_Click(object sender, RoutedEventArgs e)
        {
            var denominationWindow = new DenominationsWindow(cmd.set_max_level_coins, "Insert max level for each denomination");
            denominationWindow.Show();
        }
            
        private void Set_Max_Notes_Button_Click(object sender, RoutedEventArgs e)
        {
            var denominationWindow = new DenominationsWindow(cmd.set_max_level_notes, "Insert max level for each denomination");
            denominationWindow.Show();
        }

        private void Renew_Token_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.user_renew_token);
        }

        private void Start_Deposit_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_deposit);
        }
        private void Stop_Deposit_Button_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.stop_deposit);
        }

        private void Get_All_Levels_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.all_levels);
        }

        private void Get_Last_Transaction_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.last_transaction);
        }

        private void Get_Active_Transaction_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.active_transaction);
        }

        private void Get_Device_Info_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.get_device_info);
        }

        private void Device_Reboot_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.reboot);
        }

        private void Device_Shutdown_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.poweroff);
        }

        private void Get_User_Details_Click(object sender, RoutedEventArgs e)
        {
            UserIdWindow userIdWindow = new UserIdWindow(cmd.user_details);
            userIdWindow.Show();
        }

        private void Device_Error_Checked(object sender, RoutedEventArgs e)
        {
            Globals.SetDispenseOutput(DispenseOutput.DEVICE_ERROR);
        }

        private void Out_Timer_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This fallback is used when the text cannot be parsed, for example when it is empty,
            // not a number or too large for Int32.
            int value = 1500;
            try
            {
                value = Convert.ToInt32(Out_Timer_Textbox.Text);
            } 
            catch(Exception){}
            // Any value that parses is stored, including zero or a negative number.
            Globals.SetDispenseDelay(value);
        }

        private void show_logs_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                // The log file opens in Notepad; failure to start it, such as a missing file, is
                // shown to the user rather than thrown.
                System.Diagnostics.Process.Start("notepad.exe", Globals.GetLogger().logFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening log file. \n" + ex.Message);
            }
            
        }

        private void Start_Register_Closure_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.start_register_closure);
        }

        private void CloseDoor_Click(object sender, RoutedEventArgs e)
        {
            // Closing the door changes only the device flag locally and sends no request; the same
            // note is written to both request and response logs so it appears in each view.
            Globals.GetDevice().MainDoorOpen = false;
            Globals.GetLogger().WriteJSONRequest("Door closed. This is a manual operation.");
            Globals.GetLogger().WriteJSONResponse("Door closed. This is a manual operation.");
        }

        private void OpenDoor_Click(object sender, RoutedEventArgs e)
        {
            JObject args = new JObject();
            // Door and drawer share the door_open endpoint; the body flags choose which one opens,
            // here the main door only.
            args["main"] = true;
            args["drawer"] = false;
            SolvanoSendAsync(cmd.door_open, args.ToString());
        }

        private void IsDoorAvailable_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.door_available);
        }

        private void GetDoorStatus_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.door_status);
        }
        
        private void OpenDrawer_Click(object sender, RoutedEventArgs e)
        {
            JObject args = new JObject();
            // Same endpoint as OpenDoor_Click with the flags reversed, so only the drawer opens.
            args["main"] = false;
            args["drawer"] = true;
            SolvanoSendAsync(cmd.door_open, args.ToString());
        }

        private void Report_GetTransactions_Click(object sender, RoutedEventArgs e)
        {
            // Report queries that need filters or an ID open their own input windows; the others
            // below post an empty body.
            ReportFilterWindow window = new ReportFilterWindow(cmd.report_get_transactions);
            window.Show();
        }

        private void Report_GetTransaction_Click(object sender, RoutedEventArgs e)
        {
            TransactionIdWindow window = new TransactionIdWindow(cmd.report_get_transaction);

            window.Show();
        }

        private void Report_GetLastTransaction_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.report_get_last_transaction);
        }
        
        private void Report_GetCountability_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.report_get_countability);
        }
        
        private void Report_ResetCountability_Click(object sender, RoutedEventArgs e)
        {
            SolvanoSendAsync(cmd.report_reset_countability);
        }

        private void Enable_1_Cent_Click(object sender, RoutedEventArgs e)
        {
            // The toggle is ignored while any PaymentWindow is open or the currency is not EUR, so
            // the button then does nothing visible.
            if (IsWindowOpen<PaymentWindow>()) return;
            if (Globals.SelectedCurrency != "EUR") return;
            Globals.GetDevice().ToggleSmallCoins();
            var enabled = Globals.GetDevice().SmallCoinsEnabled;
            // The button's colour and text are taken from the device state after the toggle, not
            // from the click.
            Enable_1_Cent.Background = enabled ? Brushes.LightGreen : Brushes.LightGray;
            Enable_1_Cent.Content = enabled ? "Enabled" : "Disabled";
        }

        public bool IsWindowOpen<T>(string name = "") where T : Window
        {
            // With no name, any open window of type T counts; otherwise a window's Name must match
            // exactly, case included.
            return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        private void Expire_Token_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The token is revoked locally through TokenManager instead of through an API
                // request; any exception leads to the error message box.
                TokenManager.RevokeToken(Globals.GetToken());
                MessageBox.Show("OK\nToken was invalidated correctly.");
            } catch (Exception)
            {
                MessageBox.Show("ERROR\nException while invalidating token.");
            }
        }
    }
}
