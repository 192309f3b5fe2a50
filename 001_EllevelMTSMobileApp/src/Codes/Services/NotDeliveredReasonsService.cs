/*
 * Fetches the list of not-delivered reasons from the REST API and returns it as
 * NotDeliveredReasonModel objects. The constructor configures one HttpClient with its base
 * address, buffer limit and authorization headers. All then sends a single GET and parses the body
 * straight into models, with no status envelope. On any failure it returns an empty list.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    class NotDeliveredReasonsService : INotDeliveredReasonsService
    {
        HttpClient client;

        public List<NotDeliveredReasonModel> Items { get; private set; }
        public NotDeliveredReasonModel Item { get; private set; }
        public bool isDone { get; private set; }

        public NotDeliveredReasonsService()
        {
            client = new HttpClient();
            // Responses over 256000 bytes cannot be buffered; the client then throws, and All
            // returns its empty list.
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);

            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
        }

        public async Task<IList<NotDeliveredReasonModel>> All()
        {
            Items = new List<NotDeliveredReasonModel>();
            string url = string.Format(RestApi.NotDeliveredReasons.GetItemUrl, string.Empty);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // A body of JSON null makes DeserializeObject return null, so Items and the
                // returned list are null.
                if (response.IsSuccessStatusCode)
                    Items = JsonConvert.DeserializeObject<List<NotDeliveredReasonModel>>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                // ignored
            }
            return Items;
        }
    }
}
