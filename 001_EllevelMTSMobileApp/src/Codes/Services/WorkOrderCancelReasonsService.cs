/*
 * Fetches work-order cancel reasons from the REST API. The constructor builds an HttpClient with
 * the API base address and tokens from Settings; All sends a GET, deserialises the body as a plain
 * JSON array and stores it in Items. A non-success status, a network error or an unparseable body
 * all end with Items as the empty list created at the start.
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
    public class WorkOrderCancelReasonsService : IWorkOrderCancelReasonsService
    {
        private HttpClient client;
        public List<WorkOrderCancelReasonModel> Items { get; private set; }
        public WorkOrderCancelReasonModel Item { get; private set; }
        public bool isDone { get; private set; }

        public WorkOrderCancelReasonsService()
        {
            client = new HttpClient();
            // Bodies over 256,000 bytes fail while buffering, which the catch turns into an empty
            // result.
            client.MaxResponseContentBufferSize = 256000;
            client.BaseAddress = new Uri(RestApi.Url);

            // Tokens are read from Settings once, here.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
        }

        public async Task<IList<WorkOrderCancelReasonModel>> All()
        {
            Items = new List<WorkOrderCancelReasonModel>();
            string url = string.Format(RestApi.WorkOrderCancelReasons.GetItemUrl, string.Empty);

            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Items = JsonConvert.DeserializeObject<List<WorkOrderCancelReasonModel>>(content);
                }
            }
            catch (Exception e)
            {
            }
            return Items;
        }
    }
}
