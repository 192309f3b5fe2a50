/*
 * Reads system parameters from the REST API, either all of them or one by code. Both reads send a
 * GET through a client built once in the constructor. They unwrap a result envelope in which
 * status 0 means success, and convert its data field into the model type. Failures, including a
 * nonzero status, are logged through the ILogsService from DependencyService and end in a fallback
 * value instead of an exception. _resultModel keeps the envelope of the latest call.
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
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    class SysParameterService : ISysParameterService
    {
        HttpClient client;
        ILogsService _logService;
        public List<SysParameterModel> Items { get; private set; }
        public ResultModel _resultModel { get; set; }
        public SysParameterService()
        {
            // GZip responses are decompressed. With the 20 second timeout, an unanswered request
            // is cancelled, and the exception lands in the catch blocks below.
            var httpClientHandler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip };
            client = new HttpClient(httpClientHandler);
            client.MaxResponseContentBufferSize = 256000000;
            client.Timeout = TimeSpan.FromSeconds(20);
            client.BaseAddress = new Uri(RestApi.Url);

            // Both header values are read from Settings once, so a token changed later reaches
            // only a new instance.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            _logService = DependencyService.Get<ILogsService>();
        }

        public async Task<IList<SysParameterModel>> All()
        {
            Items = new List<SysParameterModel>();
            string url = string.Format(RestApi.SysParameter.ListItemsUrl, string.Empty);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());

                    // The data field is serialized back to JSON and parsed again to turn it into
                    // typed models. A nonzero status becomes an exception, so it takes the same
                    // logging path as transport errors.
                    if (_resultModel.status == 0)

                        Items = JsonConvert.DeserializeObject<List<SysParameterModel>>(JsonConvert.SerializeObject(_resultModel.data));

                    else

                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("SysParameters ALL", ex.Message, true, null);
            }
            return Items;
        }
        public async Task<SysParameterModel> Get(string prmCode)
        {
            string url = string.Format(RestApi.SysParameter.GetItemUrl, prmCode);
            SysParameterModel Item = null;

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)

                        Item = JsonConvert.DeserializeObject<SysParameterModel>(JsonConvert.SerializeObject(_resultModel.data));

                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("SysParameters ALL", ex.Message, true, null);
            }
            // Returns null when the HTTP status is not a success, the envelope status is nonzero
            // or the call throws. All, by contrast, returns an empty list in those cases.
            return Item;
        }
    }
}
