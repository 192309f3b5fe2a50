/*
 * Loads the vehicles assigned to a user from the REST API's driver endpoint. The constructor
 * builds the client. GetVehiclesByUserId sends one GET, unwraps a result envelope in which status
 * 0 means success, and converts its data into VehicleModel objects. Every failure is caught
 * without logging and yields an empty list.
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
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class VehiclesService : IVehiclesService
    {
        HttpClient _client;
        public ResultModel resultModel { get; set; }

        public VehiclesService()
        {
            // If RestApi.Url is not a valid absolute URI, the Uri constructor throws here after
            // _client already exists, leaving it without a base address or headers. Later relative
            // GETs then throw inside GetVehiclesByUserId, and it returns an empty list.
            try
            {
                _client = new HttpClient();
                _client.MaxResponseContentBufferSize = 256000;
                _client.BaseAddress = new Uri(RestApi.Url);
                _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer"
                    , Settings.JwtToken);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public async Task<IList<VehicleModel>> GetVehiclesByUserId(long userId)
        {
            List<VehicleModel> vehicles = new List<VehicleModel>();
            string url = string.Format(RestApi.Driver.GetItemsUrl, userId);
            try
            {
                HttpResponseMessage response = await _client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    // A nonzero status throws the server message, and the catch below discards it.
                    if (resultModel.status == 0)

                        vehicles = JsonConvert.DeserializeObject<List<VehicleModel>>(JsonConvert.SerializeObject(resultModel.data));

                    else

                        throw (new Exception(resultModel.message));
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return vehicles;
        }
    }
}
