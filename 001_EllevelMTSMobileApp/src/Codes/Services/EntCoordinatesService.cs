/*
 * Sends EntCoordinateModel records to the REST API, creating them with POST and changing them with
 * PUT, and returns the record the server sends back. Unlike the driver service, both calls return
 * null on a non-success status or an exception, so callers must check for null. Errors are logged
 * through the ILogsService that Xamarin.Forms DependencyService resolves.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class EntCoordinatesService
    {
        private HttpClient client;
        /// <summary>
        /// Resolved from DependencyService in the constructor rather than created directly. Logging
        /// goes to whichever ILogsService implementation is registered.
        /// </summary>
        private ILogsService _logService;

        public EntCoordinateModel Item { get; private set; }
        public EntCoordinatesService()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri(RestApi.Url);
            client.MaxResponseContentBufferSize = 256000;
            // Token headers are read from Settings only once, when the service is built.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            _logService = DependencyService.Get<ILogsService>();

        }

        public async Task<EntCoordinateModel> Create(EntCoordinateModel model)
        {
            Item = new EntCoordinateModel();
            var uri = string.Format(RestApi.EntCoordinates.PostItemUrl);
            var stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, stringContent);
                
                if (response.IsSuccessStatusCode)
                {
                    // The reply body is read as the saved record and replaces Item as the return
                    // value.
                    Item = JsonConvert.DeserializeObject<EntCoordinateModel>(await response.Content.ReadAsStringAsync());
                }
                else { Item = null; }
            }
            catch (Exception ex)
            {
                Item = null;
                _logService.AddLogAsync("EntCoordinatesService Create", ex.Message, true);
            }
            return Item;
        }
        public async Task<EntCoordinateModel> Update(long id, EntCoordinateModel model)
        {
            Item = new EntCoordinateModel();
            // The id fills the PUT URL, and the model is sent as the JSON body whether or not it
            // carries the same id.
            var uri = string.Format(RestApi.EntCoordinates.PutItemUrl, id);
            var stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PutAsync(uri, stringContent);

                if (response.IsSuccessStatusCode)
                {
                    Item = JsonConvert.DeserializeObject<EntCoordinateModel>(await response.Content.ReadAsStringAsync());
                }
                else { Item = null; }
            }
            catch (Exception ex)
            {
                Item = null;
                _logService.AddLogAsync("EntCoordinatesService Create", ex.Message, true);
            }
            return Item;
        }
    }
}
