/*
 * Logs a vehicle movement: type, coordinates, and the vehicle, user and work order ids, with an
 * optional task and optional stop reason.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class VehicleTransactionLogModel : BaseModel
    {
        public decimal MovementType { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public long Vehicle_Id { get; set; }
        public long User_Id { get; set; }
        public long WorkOrder_Id { get; set; }
        public long? Task_Id { get; set; }
        public int? StopDeliveryReasonId { get; set; }
    }
}
