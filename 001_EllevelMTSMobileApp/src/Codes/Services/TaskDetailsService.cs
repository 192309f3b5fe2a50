/*
 * Loads the detail rows of one task from the REST API. The constructor prepares the HttpClient and
 * creates its own LogService. All formats the task id into the list URL and parses the body
 * directly into a list, with no status envelope. Any exception is logged with the task id, and the
 * method returns whatever Items holds.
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
    public class TaskDetailsService : ITaskDetailsService
    {
        HttpClient client;
        public List<TaskDetailModel> Items { get; private set; }
        LogService LogService;

        public TaskDetailsService()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri(RestApi.Url);
            client.MaxResponseContentBufferSize = 256000;

            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            LogService = new LogService();
        }


        public async Task<IEnumerable<TaskDetailModel>> All(long taskId)
        {
            // Reset first, so a failed or non-success call returns an empty list rather than the
            // previous task's details.
            Items = new List<TaskDetailModel>();
            string url = string.Format(RestApi.TaskDetail.ListItemsUrl, taskId);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // A JSON null body leaves Items null.
                if (response.IsSuccessStatusCode)
                    Items = JsonConvert.DeserializeObject<List<TaskDetailModel>>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                LogService.AddLogAsync("Task Detail ALL TaskId", ex.Message, true, taskId.ToString());
            }
            return Items;
        }
    }
}
