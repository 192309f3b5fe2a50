/*
 * Performs create, read, update and delete calls for tasks against the REST API through one
 * HttpClient set up in the constructor. Most reads and Update unwrap a result envelope, treat
 * status 0 as success, and convert its data field into TaskModel objects by serializing and
 * parsing it again; Create and Delete do not read the envelope. Each method catches its own
 * exceptions, logs them through the ILogsService from DependencyService with an id as context, and
 * returns a fallback instead of throwing. Items, Item, isDone and _resultModel are overwritten by
 * every call, so they describe only the latest one.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class TasksService : ITasksService
    {
        HttpClient client;
        ILogsService _logService;
        public List<TaskModel> Items { get; private set; }
        public TaskModel Item { get; private set; }
        public bool isDone { get; private set; }
        public ResultModel _resultModel { get; set; }

        public TasksService()
        {
            var httpClientHandler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip };
            client = new HttpClient(httpClientHandler);
            client.BaseAddress = new Uri(RestApi.Url);
            // Bodies over 25600000 bytes fail to buffer, and a request still pending after 20
            // seconds is cancelled. Both surface as exceptions that the calling method catches and
            // logs.
            client.MaxResponseContentBufferSize = 25600000;
            client.Timeout = TimeSpan.FromSeconds(20);

            // The tokens are copied from Settings here, so requests keep the values present when
            // this instance was built.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            _logService = DependencyService.Get<ILogsService>();
        }

        public async Task<IEnumerable<TaskModel>> All(long workOrderId)
        {
            // Cleared first, so every failure path returns an empty list instead of the tasks of
            // an earlier call.
            Items = new List<TaskModel>();
            string url = string.Format(RestApi.Task.ListItemsUrl, workOrderId);
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    // Status 0 means success. Any other status is rethrown with the server
                    // message, so it is logged below like a transport error. A non-success HTTP
                    // status skips both branches and is not logged.
                    if (_resultModel.status == 0)

                        Items = JsonConvert.DeserializeObject<List<TaskModel>>(JsonConvert.SerializeObject(_resultModel.data));

                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Get Task list by WorkorderId", ex.Message, true, workOrderId.ToString());
            }
            return Items;
        }

        /// <summary>
        /// Sends all ids as repeated taskIds query parameters in one GET. For ids 5 and 9 the URL
        /// becomes GetItemsUrl + "?taskIds=5&amp;taskIds=9"; an empty list leaves GetItemsUrl
        /// unchanged. The first id opens the query with ?, so GetItemsUrl must not already carry a
        /// query string.
        /// </summary>
        public async Task<IList<TaskModel>> All(List<long> taskIds)
        {
            Items = new List<TaskModel>();
            string url = RestApi.Task.GetItemsUrl;
            for (int i = 0; i < taskIds.Count; i++)
            {
                if (i == 0)
                {
                    url += string.Format("?taskIds={0}", taskIds[i]);
                }
                else
                {
                    url += string.Format("&taskIds={0}", taskIds[i]);
                }
            }
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        Items = JsonConvert.DeserializeObject<List<TaskModel>>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                // The whole id list is joined with commas as the log context, for example "5,9".
                _logService.AddLogAsync("Get Tasks by TaskId list", ex.Message, true, string.Join(",", taskIds));
            }
            return Items;
        }

        /// <summary>
        /// Builds the same taskIds query as All(List&lt;long&gt;) and then appends workorderId=0.
        /// For ids 5 and 9 the query is "?taskIds=5&amp;taskIds=9&amp;workorderId=0"; for an empty
        /// list it is "?workorderId=0".
        /// </summary>
        public async Task<IList<TaskModel>> GetTasks(List<long> taskIds)
        {
            Items = new List<TaskModel>();
            string url = RestApi.Task.GetItemsUrl;
            for (int i = 0; i < taskIds.Count; i++)
            {
                if (i == 0)
                {
                    url += string.Format("?taskIds={0}", taskIds[i]);
                }
                else
                {
                    url += string.Format("&taskIds={0}", taskIds[i]);
                }
            }
            // With an empty id list this starts the query.
            url += (taskIds.Count == 0 ? "?" : "&") + "workorderId=0";
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        Items = JsonConvert.DeserializeObject<List<TaskModel>>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Get Tasks by TaskId list", ex.Message, true, string.Join(",", taskIds));
            }
            return Items;
        }

        /// <summary>
        /// Looks up one task inside a work order. On any failure it returns the empty TaskModel
        /// created first, never null, so a null check does not detect failure.
        /// </summary>
        public async Task<TaskModel> Find(long workOrderId, long id)
        {
            Item = new TaskModel();
            string url = string.Format(RestApi.Task.GetItemUrl, workOrderId, id);
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<TaskModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Task Find", ex.Message, true, id.ToString());
            }
            return Item;
        }

        /// <summary>
        /// Uses the same envelope handling and empty-model fallback as Find(workOrderId, id), but
        /// builds the URL from the task id alone.
        /// </summary>
        public async Task<TaskModel> Find(long id)
        {
            Item = new TaskModel();
            string url = string.Format(RestApi.Task.GetTaskUrl, id);
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<TaskModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Task Find With Related TaskIds", ex.Message, true, id.ToString());
            }
            return Item;
        }

        /// <summary>
        /// Reads from GetTaskWithDetailUrl and parses the data into a TaskModel, with the same
        /// envelope rules and empty-model fallback as Find.
        /// </summary>
        public async Task<TaskModel> GetTaskWithDetails(long id)
        {
            Item = new TaskModel();
            string url = string.Format(RestApi.Task.GetTaskWithDetailUrl, id);
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        Item = JsonConvert.DeserializeObject<TaskModel>(JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw (new Exception(_resultModel.message));
                }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Task Find With Task Details", ex.Message, true, id.ToString());
            }
            return Item;
        }

        /// <summary>
        /// Posts the model as UTF-8 JSON to the task URL of the given work order.
        /// </summary>
        public async Task<TaskModel> Create(long workOrderId, TaskModel model)
        {
            Item = new TaskModel();
            var url = string.Format(RestApi.Task.PostItemUrl, workOrderId);
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                // Unlike the reads, this parses the response body directly as a TaskModel, with no
                // status envelope. A non-success status returns the empty model without logging.
                if (response.IsSuccessStatusCode)
                    Item = JsonConvert.DeserializeObject<TaskModel>(await response.Content.ReadAsStringAsync());
                return Item;
            }
            catch (Exception ex)
            {
                // Any exception, including a body that is not valid TaskModel JSON, is logged with
                // the submitted model's Id, and the empty model is returned.
                _logService.AddLogAsync("Task Create", ex.Message, true, model.Id.ToString());
                return Item;
            }
        }

        /// <summary>
        /// Returns true only when the PUT succeeds at HTTP level and the envelope status is 0. A
        /// non-success HTTP status returns false without logging. A nonzero status is logged with
        /// the model's Id, not the id argument.
        /// </summary>
        public async Task<bool> Update(long workOrderId, long id, TaskModel model)
        {
            isDone = false;
            var url = string.Format(RestApi.Task.PutItemUrl, workOrderId, id);
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PutAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = JsonConvert.DeserializeObject<ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status == 0)
                        isDone = true;

                    else
                        throw (new Exception(_resultModel.message));
                }
                return isDone;
            }
            catch (Exception ex)
            {
                isDone = false;
                _logService.AddLogAsync("Task Update", ex.Message, true, model.Id.ToString());
                return isDone;
            }
        }

        /// <summary>
        /// Success depends on the HTTP status alone; the response body is never read.
        /// </summary>
        public async Task<bool> Delete(long workOrderId, long id)
        {
            isDone = false;
            var url = string.Format(RestApi.Task.DeleteItemUrl, workOrderId, id);
            try
            {
                var result = await client.DeleteAsync(url);
                if (result.IsSuccessStatusCode)
                    isDone = true;
                return isDone;
            }
            catch (Exception ex)
            {
                isDone = false;
                _logService.AddLogAsync("Task Delete", ex.Message, true, id.ToString());
                return isDone;
            }
        }
    }
}
