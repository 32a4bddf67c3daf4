/*
 * Drives a simulated cash device from a window. On load it lists currency codes and subscribes to
 * level changes, which it splits into recyclable coins, recyclable notes and cashbox notes.
 * Currency changes and the generate buttons refill the device, and the start button writes the
 * three lists back into the device and starts the service. Other handlers store the port and HTTPS
 * choice, create and open the server certificate, and end the process.
 */
using VALVAVO.APP.Services;
using VALVAVO.Solvano;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VALVAVO
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fixed at construction from the working directory at that moment.
        /// </summary>
        string pfxPath = $"{Environment.CurrentDirectory}{Path.DirectorySeparatorChar}Certificates";

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Globals.LoadCurrencies();
            CurrencyComboBox.ItemsSource = Globals.GetCurrencies()
                .Select(c => c.Code)
                .ToList();

            // Subscribed before the selection below is set, so levels raised by that currency
            // change are caught.
            Globals.GetDevice().LevelsChanged += LevelsChanged;

            CurrencyComboBox.SelectedItem = Globals.SelectedCurrency;
            Globals.SetLogger(new Logger());

        }
        private void LevelsChanged(Object sender, EventArgs e)
        {
            var device = Globals.GetDevice();
            // Invoke runs the update on the UI thread and waits for it, because list views only
            // accept changes there.
            this.Dispatcher.Invoke(() =>
            {
                // Each source is a deferred filter over the list the device holds now.
                // Denominations that match none of the three filters, such as cashbox coins, are
                // shown nowhere.
                Coins_Listview.ItemsSource = device.denominations.Where(n => n.Type == "coin" && n.Routing == "recycle");
                Notes_Listview.ItemsSource = device.denominations.Where(n => n.Type == "note" && n.Routing == "recycle");
                Cashbox_Listview.ItemsSource = device.denominations.Where(n => n.Type == "note" && n.Routing == "cashbox");
            });
        }
        private void CurrencyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrencyComboBox.SelectedItem is string selected)
            {
                Globals.SelectedCurrency = selected;
                Globals.GetDevice().FillDeviceRandomly();
            }
        }

        private void Button_Generate_Levels_Click(object sender, RoutedEventArgs e)
        {
            Globals.GetDevice().FillDeviceRandomly();
        }

        private void Button_Generate_Levels_Zero_Click(object sender, RoutedEventArgs e)
        {
            Globals.GetDevice().SetZeroLevels();
        }

        private void Button_Start_Device_Click(object sender, RoutedEventArgs e)
        {
            // An active logger window is taken to mean the device is already running.
            if (Globals.GetLogger().activeWindow != null) return;

            CurrencyComboBox.IsEnabled = false;

            // Empty or non-numeric text falls back to 50301.
            var port = int.TryParse(Port_Textbox.Text, out var parsedPort) ? parsedPort : 50301;
            Globals.SetPort(port);


            // Needs LevelsChanged to have set all three sources, or ToList throws on null. The new
            // list keeps only the three filtered groups, in the order coins, notes, cashbox.
            var denomList = ((IEnumerable<Denomination>)Coins_Listview.ItemsSource).ToList();
            denomList.AddRange((IEnumerable<Denomination>)Notes_Listview.ItemsSource);
            denomList.AddRange((IEnumerable<Denomination>)Cashbox_Listview.ItemsSource);

            Globals.GetDevice().denominations = denomList;
            ((App)Application.Current).StartSolvano();

            // Only the resolution happens here, and the returned instance is not kept.
            App.ServiceProvider.GetService<ServerService>();
        }

        private void Button_Install_Certificates_Click(object sender, RoutedEventArgs e)
        {
            string pfxFile = $"{pfxPath}{Path.DirectorySeparatorChar}server.pfx";

            try
            {
                // Generate only if file doesn't exist
                if (!File.Exists(pfxFile))
                {
                    // A generation failure is shown and ends the handler before the prompt.
                    new CertificateGenerator().CreateCertificates(pfxPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            var result = MessageBox.Show(
                "Install the certificate only if required.\n\nMake sure to install the certificate locally inside the 'Trusted Certificate Authorities' folder.\n\nCertificate password: 'solvano'",
                "Certificate installation",
                MessageBoxButton.YesNo
            );

            if (result == MessageBoxResult.Yes)
            {
                if (!File.Exists(pfxFile))
                {
                    MessageBox.Show("Certificate file not found. Try restarting the application.");
                    return;
                }

                try
                {
                    // Explorer opens the file with whatever handler the system has for .pfx files.
                    Process.Start("explorer", $"{pfxFile}");
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to open the certificate file.\n\nTry to install it manually from the 'Certificates' folder.");
                }
            }

        }

        private void useHttpsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            Globals.UseHttps = true;
        }

        private void useHttpsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            Globals.UseHttps = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends the whole process, including work started by StartSolvano, instead of only
            // closing this window.
            Environment.Exit(Environment.ExitCode);
        }
    }
}
