/*
 * Modal window that shows sponsor pages in its WebView2 and then closes itself. The constructor
 * starts the async sequence without awaiting it, so the dialog appears while the browser engine
 * initializes with a data folder under local application data. The timed sponsor rotation then
 * runs, a final page is set and the window closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Zip995
{
    public partial class SponsorPage : Window
    {
        public SponsorPage()
        {
            InitializeComponent();

            ShowSponsorPagesAndExit();
        }

        private async void ShowSponsorPagesAndExit()
        {
            try
            {
                // Set the user data folder for WebView2 to the application's data folder
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zalnotia");

                if (!Directory.Exists(userDataFolder))
                {
                    Directory.CreateDirectory(userDataFolder);
                }

                Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", userDataFolder);

                // CreateAsync receives the same folder that is set in the environment variable,
                // and it must finish before EnsureCoreWebView2Async can use the resulting
                // environment.
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await MyWebView.EnsureCoreWebView2Async(environment);

                // This call resolves only after its five-second wait, which keeps the dialog open
                // for at least that long.
                await CheckForZip995Key.ShowSponsorPages(MyWebView);

                MyWebView.Source = new Uri("http://www.sponsor-pages.example/promo/sponsor7.htm");

                Close();
            }
            catch (Exception ex)
            {
                // After a failure this method does not call Close, so the dialog stays open and
                // the blocked MainWindow constructor waits until the user closes it.
                MessageBox.Show("Error initializing WebView2: " + ex.Message);
            }


        }

        private void Upgrade_Button_Clicked(object sender, RoutedEventArgs e)
        {
            // Open a new tab with the URL of the purchase page
            string purchaseUrl = $"https://www.purchase-shop.example/jnpaypal.pl?quantity=1&product=Zip995&chargetotal=9.95";
            // UseShellExecute lets the shell open the URL with the default browser rather than
            // treating it as an executable.
            var psi = new ProcessStartInfo { FileName = purchaseUrl, UseShellExecute = true };
            System.Diagnostics.Process.Start(psi);
        }
    }
}
