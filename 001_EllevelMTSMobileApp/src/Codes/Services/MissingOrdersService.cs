/*
 * Fetches MissingOrderModel entries from the missing order reason endpoint with a GET. It returns
 * an empty list when the status is not a success or any exception occurs. The HttpClient is built
 * once per instance with the Settings tokens current at that moment.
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
    class MissingOrdersService : IMissingOrdersService
    {
        HttpClient client;
        public List<MissingOrderModel> Items { get; private set; }
        public MissingOrderModel Item { get; private set; }
        public bool isDone { get; private set; }

        public MissingOrdersService()
        {
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
        }
        /// <summary>
        /// Items is replaced at the start of each call, so a failed call overwrites the list from
        /// an earlier successful one with an empty list.
        /// </summary>
        public async Task<IList<MissingOrderModel>> All()
        {
            Items = new List<MissingOrderModel>();
            // Any placeholder in the URL is filled with an empty string.
            var uri = string.Format(RestApi.MissingOrderReasons.GetItemUrl, string.Empty);
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    Items = JsonConvert.DeserializeObject<List<MissingOrderModel>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {

            }
            return Items;
        }
    }
}
