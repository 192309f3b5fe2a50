/*
 * Creates vehicle transaction log entries and reads the entry returned for a vehicle, both through
 * the REST API. The two calls share one HttpClient set up in the constructor. Each unwraps a
 * result envelope in which status 0 means success, and converts its data into
 * VehicleTransactionLogModel by serializing and parsing it again. Errors are logged through the
 * ILogsService from DependencyService with the vehicle id, and an empty model is returned instead
 * of an exception.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class VehicleTransactionLogService : IVehicleTransactionLogService
    {
        HttpClient client;
        ILogsService _logService;
        public List<VehicleTransactionLogModel> Items { get; private set; }
        public VehicleTransactionLogModel Item { get; private set; }
        public bool isDone { get; private set; }
        public ResultModel _resultModel { get; set; }

        public VehicleTransactionLogService()
        {
            client = new HttpClient();
            // Responses over 256000 bytes cannot be buffered and end in the catch blocks. No
            // timeout is set here, so HttpClient's default applies.
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);

            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            _logService = DependencyService.Get<ILogsService>();
        }

        public async Task<VehicleTransactionLogModel> Create(VehicleTransactionLogModel model)
        {
            // Created first, so every failure returns a non-null, empty model.
            Item = new VehicleTransactionLogModel();
            var url = string.Format(RestApi.VehicleTransactionLogs.PostItemUrl, model);
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(url, content);

                // Here a non-success HTTP status is also turned into an exception. It is logged as
                // "StatusCode : ReasonPhrase", for example "NotFound : Not Found".
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    if (_resultModel.status == 0)

                        Item = JsonConvert.DeserializeObject<VehicleTransactionLogModel>(JsonConvert.SerializeObject(_resultModel.data));

                    else
                        throw (new Exception(_resultModel.message));
                }
                else
                    throw new Exception($"{response.StatusCode} : {response.ReasonPhrase}");
            }
            catch (Exception ex)
            {
                // The log context is the Vehicle_Id of the submitted model.
                _logService.AddLogAsync("Create VehicleTransactionLog", ex.Message, true, model.Vehicle_Id.ToString());
            }
            return Item;
        }

        public async Task<VehicleTransactionLogModel> FindLocationByVehicleId(long vehicleId)
        {
            Item = new VehicleTransactionLogModel();
            string url = string.Format(RestApi.VehicleTransactionLogs.GetItemUrl, vehicleId);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    // Status 0 with null data is treated as a failure too: it throws with the
                    // envelope's message, and the empty model is returned. Unlike in Create, a
                    // non-success HTTP status returns the empty model without logging.
                    if (_resultModel.status == 0 && _resultModel.data != null)

                        Item = JsonConvert.DeserializeObject<VehicleTransactionLogModel>(JsonConvert.SerializeObject(_resultModel.data));

                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Get VehicleTransactionLog by vehicleId", ex.Message, true, vehicleId.ToString());
            }
            return Item;
        }
    }
}
