/*
 * Wraps the driver REST endpoints for listing, creating, finding, updating and deleting
 * DriverModel records, all over one HttpClient. Each method first resets its public result
 * property (Items, Item or isDone), fills it only on a success status, and returns it. A failure
 * therefore gives an empty list, a blank DriverModel or false, never the result of an earlier
 * call. Exceptions raised inside the request are not rethrown. They go to LogService.AddLogAsync,
 * which is not awaited, so the method returns without waiting for the log post.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class DriversService : IDriversService, IService<DriverModel>
    {
        HttpClient _client;
        public List<DriverModel> Items { get; private set; }
        /// <summary>
        /// Holds the envelope from the last three-argument Find that got a success status, so a
        /// caller can read its status and message when a blank DriverModel comes back. It is not
        /// reset at the start of a call, so after a failed request it still holds an earlier
        /// envelope.
        /// </summary>
        public ResultModel _resultModel { get; set; }
        public DriverModel Item { get; private set; }
        public bool isDone { get; private set; }

        LogService LogService;

        public DriversService(bool isAuthenticationRequired)
        {
            _client = new HttpClient();
            _client.MaxResponseContentBufferSize = 256000;
            _client.BaseAddress = new Uri(RestApi.Url);
            // Both token headers are copied from Settings once, here. A token that changes later
            // is not used until a new DriversService is created.
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            LogService = new LogService();
        }
        public async Task<IList<DriverModel>> All()
        {
            Items = new List<DriverModel>();
            // Any placeholder in the list URL is filled with an empty string.
            var uri = string.Format(RestApi.Driver.ListItemsUrl, string.Empty);
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    Items = JsonConvert.DeserializeObject<List<DriverModel>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("Drivers ALL", ex.Message, true);
            }
            return Items;
        }

        public async Task<DriverModel> Create(DriverModel model)
        {
            Item = new DriverModel();
            var uri = string.Format(RestApi.Driver.PostItemUrl);
            var stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await _client.PostAsync(uri, stringContent);
                if (response.IsSuccessStatusCode)
                {
                    Item = JsonConvert.DeserializeObject<DriverModel>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("User Create", ex.Message, true, model.Id.ToString());
            }
            return Item;
        }

        public async Task<bool> Delete(long id)
        {
            isDone = false;
            var uri = string.Format(RestApi.Driver.DeleteItemUrl, id);
            try
            {
                HttpResponseMessage response = await _client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    isDone = true;
                }
            }
            catch (Exception ex)
            {
                isDone = false;
                LogService.AddLogAsync("User Delete", ex.Message, true, id.ToString());
            }
            return isDone;
        }
        public async Task<DriverModel> Find(long id)
        {
            Item = new DriverModel();
            var uri = string.Format(RestApi.Driver.GetItemUrl, id);
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    Item = JsonConvert.DeserializeObject<DriverModel>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("User Find", ex.Message, true, id.ToString());
            }
            return Item;
        }

        public async Task<DriverModel> Find(string tckn, string password, string deviceId)
        {
            Item = new DriverModel();
            // Each part is escaped for the URL, and a null deviceId becomes an empty segment. If
            // tckn or password is null, EscapeDataString throws here, before the try, so that
            // exception reaches the caller.
            var uri = string.Format(RestApi.Driver.SearchItemUrl, Uri.EscapeDataString(tckn), Uri.EscapeDataString(password), Uri.EscapeDataString(deviceId ?? ""));
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    // This endpoint answers with a ResultModel envelope rather than a bare
                    // DriverModel. Status 0 is the only value treated as success.
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)
                    {
                        // data arrives as an untyped object, so it is serialized back to JSON and
                        // read again to get a typed DriverModel.
                        Item = JsonConvert.DeserializeObject<DriverModel>(JsonConvert.SerializeObject(_resultModel.data));
                    }
                    else
                    {

                        // Thrown only to reach the catch below. The catch logs the server message
                        // with tckn as the document number and leaves Item blank.
                        throw new Exception(_resultModel.message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("Driver Find (tckno,password) ", ex.Message, true, tckn.ToString());
            }
            return Item;
        }
        public async Task<DriverModel> Find(string tckn)
        {
            Item = new DriverModel();
            // Only tckn and an empty string are passed, unescaped. The body is read straight into
            // DriverModel, without the envelope the three-argument overload expects.
            var uri = string.Format(RestApi.Driver.SearchItemUrl, tckn, "");
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    Item = JsonConvert.DeserializeObject<DriverModel>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("Driver Find TC No", ex.Message, true, tckn.ToString());
            }
            return Item;
        }
        /// <summary>
        /// Returns true only for a success status. The reply body is never read, so any data the
        /// server sends back after the update is ignored.
        /// </summary>
        public async Task<bool> Update(long id, DriverModel model)
        {
            isDone = false;

            var uri = string.Format(RestApi.Driver.PutItemUrl, id);

            var stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await _client.PutAsync(uri, stringContent);
                if (response.IsSuccessStatusCode)
                {
                    isDone = true;
                }
            }
            catch (Exception ex)
            {
                isDone = false;
                LogService.AddLogAsync("Driver Update", ex.Message, true, id.ToString());
            }
            return isDone;
        }
    }
}
