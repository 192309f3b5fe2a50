/*
 * Wraps the work-order REST endpoints: listing, create, update, delete, route calculation and
 * fetching by id. The constructor sets up one shared HttpClient with gzip decompression, a
 * 20-second timeout, a large response buffer and the stored tokens, and resolves the log service.
 * Most calls send a request, parse the body as a ResultModel envelope, treat status 0 as success
 * and re-read its data as the target type, and throw the message otherwise. Failures inside each
 * try are caught and logged rather than rethrown, so callers get an empty model, an empty list or
 * false instead of an exception.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class WorkOrderService : IWorkOrdersService
    {
        private HttpClient client;
        private ILogsService _logService;
        /// <summary>
        /// Items, Item, isDone and _resultModel hold the latest call's result and are overwritten
        /// by each call, so overlapping calls on one instance share them.
        /// </summary>
        public List<WorkOrderModel> Items { get; private set; }
        public WorkOrderModel Item { get; private set; }
        public bool isDone { get; private set; }
        public ResultModel _resultModel { get; set; }

        public WorkOrderService()
        {
            var httpClientHandler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip
            };
            client = new HttpClient(httpClientHandler);
            // A buffer near 256 MB allows large payloads; calls running past 20 seconds are
            // cancelled, and the resulting exception is caught and logged like other failures.
            client.MaxResponseContentBufferSize = 256000000;
            client.Timeout = TimeSpan.FromSeconds(20);
            client.BaseAddress = new Uri(RestApi.Url);

            // Header values are copied from Settings once here, so a token changed later does not
            // reach this instance.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);

            // Every catch block below reports through this log service.
            _logService = DependencyService.Get<ILogsService>();
        }

        /// <summary>
        /// Reads a bare JSON array rather than the ResultModel envelope; a non-success status
        /// returns the empty list without any log entry.
        /// </summary>
        public async Task<IList<WorkOrderModel>> All()
        {
            Items = new List<WorkOrderModel>();
            string url = string.Format(RestApi.WorkOrder.ListItemsUrl, string.Empty);

            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Items = JsonConvert.DeserializeObject<List<WorkOrderModel>>(content);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorders ALL", e.Message, true, null);
            }
            return Items;
        }

        public async Task<IList<WorkOrderModel>> All(long vehicleId, long userId, List<decimal> status)
        {
            // A local list that shadows the Items property, so this overload leaves Items
            // unchanged.
            List<WorkOrderModel> Items = new List<WorkOrderModel>();
            // Builds repeated query values, e.g. [1, 2] gives "1&status=2" and an empty list gives
            // ""; values use the current culture's format, and a null list throws here, outside
            // the try, so the caller gets that exception.
            string statuss = string.Join("&status=", status);
            string url = string.Format(RestApi.WorkOrder.ListItemsByVehicleIdUrl, vehicleId, userId, statuss);
            try
            {
                var response = await client.GetAsync(url);
                // A non-success HTTP status skips the body and returns the empty list without a
                // log entry.
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    // Status 0 means success; data arrives as an untyped JSON token, so it is
                    // serialised back and parsed again into the target type, while any other
                    // status becomes an exception whose message the catch logs.
                    if (_resultModel.status == 0)
                        Items = JsonConvert.DeserializeObject<List<WorkOrderModel>>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new Exception(_resultModel.message);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorders ALL VehicleId", e.Message, true, vehicleId.ToString());
            }
            return Items;
        }

        public async Task<WorkOrderModel> Create(WorkOrderModel model)
        {
            // Reset to a new model so any failure returns an object with Id 0 rather than null or
            // the previous result.
            Item = new WorkOrderModel();
            string url = string.Format(RestApi.WorkOrder.PostItemUrl);
            // Serialisation happens before the try, so an error there reaches the caller instead
            // of being logged.
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<WorkOrderModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new Exception(_resultModel.message);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorder Create", e.Message, true, model.Id.ToString());
            }
            return Item;
        }

        public async Task<bool> Delete(long id)
        {
            isDone = false;
            string url = string.Format(RestApi.WorkOrder.DeleteItemUrl, id);
            try
            {
                var response = await client.DeleteAsync(url);
                // Success depends on the HTTP status alone; the body is neither read nor checked
                // for an envelope status.
                if (response.IsSuccessStatusCode) isDone = true;
            }
            catch (Exception e)
            {
                isDone = false;
                _logService.AddLogAsync("Workorder Delete", e.Message, true, id.ToString());
            }
            return isDone;
        }

        public async Task<WorkOrderModel> Find(long id, string latitude, string longitude)
        {
            Item = new WorkOrderModel();
            // Asks the route-calculation endpoint; latitude and longitude go into the URL exactly
            // as the caller formatted them.
            string url = string.Format(RestApi.WorkOrder.CalculateRouteUrl, id, latitude, longitude);
            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<WorkOrderModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new Exception(_resultModel.message);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorder CalculateRoute", e.Message, true, id.ToString());
            }
            return Item;
        }

        public async Task<bool> Update(long id, WorkOrderModel model)
        {
            isDone = false;
            string url = string.Format(RestApi.WorkOrder.PutItemUrl, id);
            // As in Create, serialisation runs outside the try.
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            try
            {
                var response = await client.PutAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    // isDone becomes true only when both the HTTP status and the envelope status
                    // report success; otherwise the server message or the HTTP code and reason
                    // phrase is logged.
                    if (_resultModel.status == 0) isDone = true;
                    else throw new Exception(_resultModel.message);
                }
                else
                    throw new Exception($"{response.StatusCode} : {response.ReasonPhrase}");
            }
            catch (Exception e)
            {
                isDone = false;
                _logService.AddLogAsync("Workorder Update", e.Message, true, id.ToString());
            }
            return isDone;
        }

        public async Task<WorkOrderModel> Find(long id)
        {
            Item = new WorkOrderModel();
            // Uses GetItemUrl, while GetWorkOrder uses GetWorkOrderById; the two methods otherwise
            // differ only in their log label.
            string url = string.Format(RestApi.WorkOrder.GetItemUrl, id);

            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<WorkOrderModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new Exception(_resultModel.message);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorder Find With Tasks and Details", e.Message, true, id.ToString());
            }
            return Item;
        }

        public async Task<WorkOrderModel> GetWorkOrder(long id)
        {
            Item = new WorkOrderModel();
            string url = string.Format(RestApi.WorkOrder.GetWorkOrderById, id);

            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<WorkOrderModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new Exception(_resultModel.message);
                }
            }
            catch (Exception e)
            {
                _logService.AddLogAsync("Workorder Find", e.Message, true, id.ToString());
            }
            return Item;
        }
    }
}
