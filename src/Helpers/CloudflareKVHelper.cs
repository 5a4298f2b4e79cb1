using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AIPhotoUpscaler.Model;

namespace General.Helpers
{
    /// <summary>
    /// Writes to the KV namespace that the splash screen reads the keys from.
    /// </summary>
    public static class CloudflareKVHelper
    {
        private static string bearerToken = "YOUR_API_TOKEN";
        private static string namespaceId = "YOUR_NAMESPACE_ID";
        private static string accountId = "YOUR_ACCOUNT_ID";

        /// <summary>
        /// Marks the stored key invalid as of now, keeping its other fields, so that the splash
        /// screen's 30-day rule lets it return later. Nobody awaits it, so it logs its own errors.
        /// </summary>
        public static async Task InvalidateApiKeyAsync(string keyName)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", $"Bearer {bearerToken}");
                    string url = $"https://api.cloudflare.com/client/v4/accounts/{accountId}/storage/kv/namespaces/{namespaceId}/values/{Uri.EscapeDataString(keyName)}";

                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    var obj = JsonSerializer.Deserialize<ApiKeyData>(await response.Content.ReadAsStringAsync());

                    obj.isValid = "false";
                    obj.dateInvalidation = DateTime.Now.ToString("o");

                    var content = new StringContent(JsonSerializer.Serialize(obj), Encoding.UTF8, "application/json");
                    response = await client.PutAsync(url, content);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                ErrorMessages.InsertLog("Exception in InvalidateApiKeyAsync: " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
