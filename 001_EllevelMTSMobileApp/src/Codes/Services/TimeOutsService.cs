/*
 * Fetches the time-out reasons list from the REST API in one GET and returns it as TimeOutModel
 * objects. The client is configured once in the constructor. All parses the body directly, with no
 * status envelope, ignores every exception, and returns an empty list when the call fails.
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

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    class TimeOutsService : ITimeOutsService
    {
        HttpClient client;

        public List<TimeOutModel> Items { get; private set; }
        public TimeOutModel Item { get; private set; }
        public bool isDone { get; private set; }

        public TimeOutsService()
        {
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer"
                , Settings.JwtToken);
        }

        public async Task<IList<TimeOutModel>> All()
        {
            // Set before the request, so a failed, non-success or throwing call returns an empty
            // list instead of the result of an earlier call.
            Items = new List<TimeOutModel>();
            // Formatting with string.Empty fills a {0} placeholder in the template with nothing.
            string url = string.Format(RestApi.TimeOutReasons.GetItemUrl, string.Empty);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                    Items = JsonConvert.DeserializeObject<List<TimeOutModel>>(await
                        response.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                // ignored
            }
            return Items;
        }
    }
}
