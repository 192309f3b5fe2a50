/*
 * Model that adds one Description text property to BaseModel.
 */
using Ellevel.MTS.MobileApp.Codes.Models;

namespace Ellevel.MTS.MobileApp.Models
{
    public class NotDeliveredReasonModel : BaseModel
    {
        public string Description { get; set; }
    }
}
