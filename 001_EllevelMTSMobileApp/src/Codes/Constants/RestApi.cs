/*
 * Keeps the server's base address and the relative route templates for the app's remote calls, one
 * nested static class per resource. Placeholders are positional, so arguments must follow the
 * order each template names them in. string.Format does no URL escaping, so values holding spaces,
 * & or ? must be encoded before they are formatted in. Apart from LicenseUrl, the templates carry
 * no host and no leading slash.
 */
namespace Ellevel.MTS.MobileApp.Codes.Constants
{
    /// <summary>
    /// The service address (Url) comes from the licence lookup or the saved driver; every template
    /// below is relative to it and is filled with string.Format by its service.
    /// </summary>
    public class RestApi
    {
        /// <summary>
        /// A single static value shared by every caller; it stays null until something sets it.
        /// </summary>
        public static string Url { get; set; }

        /// <summary>
        /// Instance method, unlike the static members around it, so a RestApi object is needed to
        /// call it and getApiSifre; both return a fixed literal.
        /// </summary>
        public string getApiUser()
        {
            return "YOUR_API_USER";
        }

        public string getApiSifre()
        {
            return "YOUR_API_PASSWORD";
        }

        public static class License
        {
            /// <summary>
            /// The only absolute address in this class; every other constant holds just a path.
            /// </summary>
            public const string LicenseUrl = "http://localhost:5005/";
            /// <summary>
            /// Example: string.Format(GetConnection, "MTS", "u1", "2.1", "c1", "phone") gives
            /// licence/connection?system=MTS&amp;userCode=u1&amp;version=2.1&amp;clientCode=c1&amp;deviceInfo=phone.
            /// </summary>
            public const string GetConnection = "licence/connection?system={0}&userCode={1}&version={2}&clientCode={3}&deviceInfo={4}";
        }

        public static class Token
        {
            public const string GetTokenUrl = "token";
        }

        public static class Driver
        {
            public const string ListItemsUrl = "api/drivers";
            public const string GetItemUrl = "api/drivers/{0}";
            public const string PostItemUrl = "api/drivers";
            public const string PutItemUrl = "api/drivers/{0}";
            public const string DeleteItemUrl = "api/drivers/{0}";
            /// <summary>
            /// Arguments go in this order: tckn, password, deviceId, and all three travel in the
            /// query string.
            /// </summary>
            public const string SearchItemUrl = "api/drivers/search?tckn={0}&password={1}&deviceId={2}";
            public const string GetItemsUrl = "api/drivers/{0}/vehicles";
        }

        public static class WorkOrder
        {
            public const string ListItemsUrl = "api/workorders";
            /// <summary>
            /// Example: string.Format(ListItemsByVehicleIdUrl, 12, 5, 1) gives
            /// api/workorders/vehicle/12?userId=5&amp;status=1.
            /// </summary>
            public const string ListItemsByVehicleIdUrl = "api/workorders/vehicle/{0}?userId={1}&status={2}";
            /// <summary>
            /// Despite its name this points at the order's task list; GetWorkOrderById below
            /// addresses the order itself.
            /// </summary>
            public const string GetItemUrl = "api/workorders/{0}/tasks";
            public const string GetWorkOrderById = "api/workorders/{0}";
            /// <summary>
            /// string.Format writes doubles in the current culture, so under a comma-decimal
            /// culture 41.5 becomes 41,5 unless the coordinates are formatted invariantly first.
            /// </summary>
            public const string CalculateRouteUrl = "api/workorders/{0}/route?latitude={1}&longitude={2}";
            public const string PostItemUrl = "api/workorders";
            public const string PutItemUrl = "api/workorders/{0}";
            public const string DeleteItemUrl = "api/workorders/{0}";
        }

        public static class Task
        {
            public const string ListItemsUrl = "api/tasks?workOrderId={0}";
            /// <summary>
            /// Has no placeholder, so the ids are not carried in this path.
            /// </summary>
            public const string GetItemsUrl = "api/tasks/byids";
            /// <summary>
            /// {0} is the work order id and {1} the task id; PutItemUrl and DeleteItemUrl take them
            /// in the same order.
            /// </summary>
            public const string GetItemUrl = "api/workorders/{0}/tasks/{1}";
            public const string GetTaskUrl = "api/tasks/{0}";
            public const string GetTaskWithDetailUrl = "api/tasks/{0}/details";
            public const string PostItemUrl = "api/workorders/{0}/tasks";
            public const string PutItemUrl = "api/workorders/{0}/tasks/{1}";
            public const string DeleteItemUrl = "api/workorders/{0}/tasks/{1}";
        }

        public static class TaskDetail
        {
            public const string ListItemsUrl = "api/taskdetails?taskId={0}";
        }

        public static class Document
        {
            /// <summary>
            /// Documents sit under a task: {0} is the task id and {1}, where present, the document
            /// id.
            /// </summary>
            public const string ListItemsUrl = "api/tasks/{0}/documents";
            public const string GetItemUrl = "api/tasks/{0}/documents/{1}";
            public const string PostItemUrl = "api/tasks/{0}/documents";
            public const string PutItemUrl = "api/tasks/{0}/documents/{1}";
            public const string DeleteItemUrl = "api/tasks/{0}/documents/{1}";
        }

        public static class EntCoordinates
        {
            public const string PostItemUrl = "api/entcoordinates";
            public const string PutItemUrl = "api/entcoordinates/{0}";
        }

        public static class VehicleTransactionLogs
        {
            public const string PostItemUrl = "api/vehicletransactionlogs";
            public const string GetItemUrl = "api/vehicletransactionlogs/vehicle/{0}/last";
        }

        public static class SysParameter
        {
            public const string ListItemsUrl = "api/sysparameters";
            public const string GetItemUrl = "api/sysparameters/{0}";
        }

        public static class LateDeliveryReasons
        {
            public const string GetItemUrl = "api/reasons/latedelivery";
        }

        public static class NotDeliveredReasons
        {
            public const string GetItemUrl = "api/reasons/notdelivered";
        }

        public static class MissingOrderReasons
        {
            public const string GetItemUrl = "api/reasons/missingorder";
        }

        public static class MissingCollectionDetailReason
        {
            public const string GetItemUrl = "api/reasons/missingcollection";
        }

        public static class TimeOutReasons
        {
            public const string GetItemUrl = "api/reasons/timeout";
        }

        public static class WorkOrderCancelReasons
        {
            public const string GetItemUrl = "api/reasons/workordercancel";
        }

        public static class LogManager
        {
            /// <summary>
            /// A null documentNo, the default in ILogsService.AddLogAsync, is written by
            /// string.Format as an empty string, so the query ends in documentNo=.
            /// </summary>
            public const string AddLogUrl = "api/logs?operation={0}&message={1}&isError={2}&documentNo={3}";
        }
    }
}
