/*
 * Shows a splash window while a load started by the constructor builds the main window and reads
 * API keys, named apiKey1, apiKey2 and so on, one at a time from a Cloudflare KV namespace into
 * the shared view model's list. On success the main window takes over and the splash closes. On
 * failure the error panels appear, and closing the splash then shuts the application down.
 */
using AIPhotoUpscaler.Model;
using General.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace AIPhotoUpscaler
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Read by Window_Closing; true only after a failed load, so closing the splash then ends
        /// the process.
        /// </summary>
        private bool flg_shutdown_onClose;

        /// <summary>
        /// Sent as the bearer token in the Authorization header of every KV read.
        /// </summary>
        private string bearerToken = "YOUR_API_TOKEN";
        /// <summary>
        /// Account and namespace identifiers fill in the path of the KV value URL.
        /// </summary>
        private string namespaceId = "YOUR_NAMESPACE_ID";
        private string accountId = "YOUR_ACCOUNT_ID";

        public SplashScreen()
        {
            InitializeComponent();

            HL_SendEmail.NavigateUri = new Uri("mailto:support@apps.example?subject=App: " + App.AppName, UriKind.Absolute);

            // Not awaited, so the constructor returns while keys load; Loading must report its own
            // errors because an async void method has no caller to receive them.
            Loading();
        }
        private async void Loading()
        {
            try
            {
                MainWindow mainwindow = new MainWindow();

                await GetSequentialApiKeysAsync();

                // Cleared before Close, because Window_Closing runs during Close and would
                // otherwise shut down the application.
                flg_shutdown_onClose = false;

                Application.Current.MainWindow = mainwindow;
                this.Close();
                mainwindow.Show();
            }
            catch (Exception ex)
            {
                // Failure path: the spinner is hidden and both error panels are shown. The splash
                // stays open until the user closes it, which then shuts down the application.
                ErrorMessages.InsertLog("Exception in Loading: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);

                txt_err_det.Text = "Exception in Loading: " + ex.Message;
                SP_err_det.Visibility = Visibility.Visible;
                PR_loading.Visibility = Visibility.Hidden;
                SP_err.Visibility = Visibility.Visible;

                flg_shutdown_onClose = true;
            }
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Closing here also goes through Window_Closing, so after a failed load it ends the
            // application.
            this.Close();
        }

        //Open hyperlinks in web browser
        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the OS open the URI with its default handler, such as a mail
            // client for the mailto link. Handled stops further processing of the event.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (flg_shutdown_onClose)
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Reads keys in number order until a request does not succeed. Accepted keys are appended
        /// to the view model's ApiKeysList, so the list keeps key-number order.
        /// </summary>
        public async Task GetSequentialApiKeysAsync()
        {
            int index = 1;
            bool moreKeys = true;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {bearerToken}");
                while (moreKeys)
                {
                    string key = $"apiKey{index}";
                    string url = $"https://api.cloudflare.com/client/v4/accounts/{accountId}/storage/kv/namespaces/{namespaceId}/values/{Uri.EscapeDataString(key)}";
                    // Network failures throw out of this method and reach the catch in Loading.
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var obj = System.Text.Json.JsonSerializer.Deserialize<ApiKeyData>(content);

                        bool validKey = false;
                        // The flag is compared as exact text, so a value such as "True" or a
                        // missing flag yields no key.
                        if (obj.isValid == "true")
                        {
                            validKey = true;
                        }
                        else if (obj.isValid == "false" && DateTime.TryParse(obj.dateInvalidation, out var parsedDate))
                        {
                            // Accept keys invalidated more than 30 days ago
                            if (parsedDate < DateTime.Now.AddDays(-30))
                            {
                                // Example: checked on day 40, the cutoff is day 10, so a key
                                // invalidated on day 5 is accepted and one invalidated on day 12
                                // is not.
                                validKey = true;
                            }
                        }


                        if (validKey)
                        {
                            var apiKeyInfo = new ApiKeyInfo
                            {
                                KeyName = key,
                                Value = obj.apiKey,
                                IsValid = true
                            };
                            ((App)Application.Current).ViewModel.ApiKeysList.Add(apiKeyInfo);
                        }
                        // Each successful read advances the index, even for a rejected key, so a
                        // rejection does not end the scan.
                        index++;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // A 404 marks the first unused number; with apiKey1 to apiKey3 stored, the
                        // request for apiKey4 ends the loop.
                        moreKeys = false;
                    }
                    else
                    {
                        // Any other status also stops the scan without throwing, and keeps the
                        // keys gathered so far.
                        moreKeys = false;
                    }
                }
            }
        }
    }
}
