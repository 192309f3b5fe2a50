/*
 * Late-delivery reason entry: BaseModel fields plus a description text.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class LateDeliveryReasonModel : BaseModel
    {
        public string Description { get; set; }
    }
}
