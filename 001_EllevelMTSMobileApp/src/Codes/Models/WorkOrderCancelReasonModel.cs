/*
 * Cancel-reason record: BaseModel fields plus a description.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class WorkOrderCancelReasonModel : BaseModel
    {
        public string Description { get; set; }
    }
}
