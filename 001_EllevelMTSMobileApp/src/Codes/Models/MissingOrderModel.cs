/*
 * Missing-order reason: description, optional EllevelNedenKod, and whether an inbound row is
 * created.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class MissingOrderModel : BaseModel
    {
        public string Description { get; set; }
        public long? EllevelNedenKod { get; set; }
        public bool CreateInboundRow { get; set; }
    }
}
