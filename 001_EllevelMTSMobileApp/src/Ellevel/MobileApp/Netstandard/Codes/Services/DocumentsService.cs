/*
 * Wraps a REST API for documents that belong to a task: listing, fetching, creating, updating and
 * deleting. Every method builds a relative URL by formatting a RestApi.Document template with the
 * task id, and with the document id where needed, then sends it through one shared HttpClient. All
 * and Find unwrap a ResultModel envelope in which status 0 means success, while Create reads a
 * bare DocumentModel. Create switches the client's Authorization to Basic, so later calls on the
 * same instance send Basic instead of the Bearer set in the constructor. The public properties are
 * overwritten on each call and so hold only the latest result.
 */
namespace Ellevel.MobileApp.Netstandard.Codes.Services
{
    using Ellevel.MTS.MobileApp.Codes.Constants;
    using Ellevel.MTS.MobileApp.Codes.Helpers;
    using Ellevel.MTS.MobileApp.Codes.Interfaces;

    public class DocumentsService : IDocumentsService
    {
        /// <summary>
        /// Created once per service instance, so its headers and base address persist across all
        /// calls made through this object.
        /// </summary>
        private System.Net.Http.HttpClient client;

        #region | Public Properties & Ctor |

        /// <summary>
        /// Result of the most recent All call; an empty list after any failure.
        /// </summary>
        public System.Collections.Generic.List<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel> Items { get; private set; }
        /// <summary>
        /// Result of the most recent Create or Find call.
        /// </summary>
        public Ellevel.MTS.MobileApp.Codes.Models.DocumentModel Item { get; private set; }

        /// <summary>
        /// Outcome of the most recent Delete or Update call.
        /// </summary>
        public bool isDone { get; private set; }

        /// <summary>
        /// Envelope parsed by the latest All or Find; its data is untyped and gets converted to the
        /// model type.
        /// </summary>
        public Ellevel.MTS.MobileApp.Codes.Models.ResultModel _resultModel { get; set; }
        /// <summary>
        /// Requests time out after two minutes, which surfaces as an exception: All, Find and
        /// Create swallow it, while Delete and Update pass it to the caller.
        /// </summary>
        public DocumentsService()
        {
            client = new System.Net.Http.HttpClient();
            client.BaseAddress = new System.Uri(RestApi.Url);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Settings.Token);
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.JwtToken);
            client.Timeout = System.TimeSpan.FromMinutes(2.0);
        }

        #endregion

        #region | Private Methods |
        /// <summary>
        /// Any scheme other than Basic, including the constructor's Bearer, is replaced, and the
        /// change persists for later calls.
        /// </summary>
        private void AddAuthorizationHeaderIfMissing()
        {
            if ((client.DefaultRequestHeaders.Authorization is null) ||
                (client.DefaultRequestHeaders.Authorization.Scheme != "Basic"))
            {
                var token = Settings.Token;
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", token);
            }
        }
        #endregion

        #region | Public Methods |

        /// <summary>
        /// Returns an empty list for a failed HTTP status, a non-zero status, a parse error or a
        /// network error, so callers cannot tell failure from an empty result.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel>> All(long taskId)
        {
            Items = new System.Collections.Generic.List<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel>();
            var method = System.String.Format(RestApi.Document.ListItemsUrl, taskId);
            try
            {
                var response = await client.GetAsync(method);
                if (response.IsSuccessStatusCode)
                {
                    // Serializing data and deserializing it again turns the untyped data value
                    // into the typed list.
                    _resultModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Ellevel.MTS.MobileApp.Codes.Models.ResultModel>(await response.Content.ReadAsStringAsync());
                    // A non-zero status, for example 1, throws and is caught below, leaving Items
                    // empty.
                    if (_resultModel.status is 0)
                        Items = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(_resultModel.data));
                    else
                        throw new System.Exception(_resultModel.message);
                }
            }
            catch (System.Exception)
            {
            }
            return Items;
        }

        /// <summary>
        /// Unlike All and Find, the body is read as a bare DocumentModel with no status envelope.
        /// </summary>
        public async System.Threading.Tasks.Task<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel> Create(long taskId, Ellevel.MTS.MobileApp.Codes.Models.DocumentModel model)
        {
            AddAuthorizationHeaderIfMissing();

            // A failed HTTP status or an exception gives the caller null.
            Item = new Ellevel.MTS.MobileApp.Codes.Models.DocumentModel();
            var method = System.String.Format(RestApi.Document.PostItemUrl, taskId);
            var stringContent = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model),
                                                                  System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(method, stringContent);
                if (response.IsSuccessStatusCode)
                    Item = Newtonsoft.Json.JsonConvert.DeserializeObject<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel>(await response.Content.ReadAsStringAsync());
                else
                    Item = null;
            }
            catch (System.Exception)
            {
                Item = null;
            }
            return Item;
        }

        /// <summary>
        /// No try/catch here: a network error or timeout propagates, and a failed status returns
        /// false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Delete(long taskId, long id)
        {
            isDone = false;
            var method = System.String.Format(RestApi.Document.DeleteItemUrl, taskId, id);
            var response = await client.DeleteAsync(method);
            if (response.IsSuccessStatusCode)
                isDone = true;

            return isDone;
        }

        /// <summary>
        /// A failed HTTP status or a parse error returns an empty DocumentModel, but a non-zero
        /// status returns null, so callers must handle both.
        /// </summary>
        public async System.Threading.Tasks.Task<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel> Find(long taskId, long id)
        {
            Item = new Ellevel.MTS.MobileApp.Codes.Models.DocumentModel();
            var method = System.String.Format(RestApi.Document.GetItemUrl, taskId, id);
            try
            {
                var response = await client.GetAsync(method);
                if (response.IsSuccessStatusCode)
                {
                    _resultModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Ellevel.MTS.MobileApp.Codes.Models.ResultModel>(await response.Content.ReadAsStringAsync());
                    if (_resultModel.status is 0)
                        Item = Newtonsoft.Json.JsonConvert.DeserializeObject<Ellevel.MTS.MobileApp.Codes.Models.DocumentModel>(Newtonsoft.Json.JsonConvert.SerializeObject(_resultModel.data));
                    else
                    {
                        Item = null;
                        throw new System.Exception(_resultModel.message);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return Item;
        }

        /// <summary>
        /// Like Delete, exceptions propagate and only the HTTP status decides the result; no
        /// response body is read.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Update(long taskId, long id, Ellevel.MTS.MobileApp.Codes.Models.DocumentModel model)
        {
            isDone = false;
            var method = System.String.Format(RestApi.Document.PutItemUrl, taskId, id);
            var stringContent = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model),
                                                                  System.Text.Encoding.UTF8, "application/json");
            var response = await client.PutAsync(method, stringContent);
            if (response.IsSuccessStatusCode)
                isDone = true;

            return isDone;
        }

        #endregion
    }
}
