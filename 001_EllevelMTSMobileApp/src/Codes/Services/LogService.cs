/*
 * Posts log entries to the REST API. AddLogAsync puts the operation, message, error flag and
 * optional document number into the URL and sends an empty JSON body. It is async void, so callers
 * cannot await it, it returns to them at its first await, and any failure inside the try is
 * dropped silently.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class LogService : ILogsService
    {
        HttpClient client;
        public bool isDone { get; private set; }
        public LogService()
        {
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
        }
        public async void AddLogAsync(string operation, string message, bool isError, string documentNo = null)
        {
            // Each text is URI-escaped. A null documentNo becomes an empty segment, and isError is
            // formatted as True or False.
            var uri = string.Format(RestApi.LogManager.AddLogUrl, Uri.EscapeDataString(operation), Uri.EscapeDataString(message), isError, Uri.EscapeDataString(documentNo ?? ""));

            try
            {
                var stringContent = new StringContent("", Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, stringContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
