/*
 * Fetches the list of LateDeliveryReasonModel entries from the REST API with one GET. The client
 * carries the Settings tokens read at construction. All returns a fresh empty list when the status
 * is not a success or any exception occurs, so callers cannot tell a failure from an empty result.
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
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    class LateDeliveryReasonsService : ILateDeliveryReasonsService
    {
        HttpClient client;
        public List<LateDeliveryReasonModel> Items { get; private set; }
        public LateDeliveryReasonModel Item { get; private set; }
        public bool isDone { get; private set; }

        public LateDeliveryReasonsService()
        {
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
        }
        public async Task<IList<LateDeliveryReasonModel>> All()
        {
            Items = new List<LateDeliveryReasonModel>();
            // Any placeholder in the reason URL is filled with an empty string.
            var uri = string.Format(RestApi.LateDeliveryReasons.GetItemUrl, string.Empty);
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    Items = JsonConvert.DeserializeObject<List<LateDeliveryReasonModel>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {

            }
            return Items;
        }
    }
}
