/*
 * Response envelope; WorkOrderService treats status 0 as success and unwraps data.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class ResultModel : BaseModel
    {
        public int status { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }
}
