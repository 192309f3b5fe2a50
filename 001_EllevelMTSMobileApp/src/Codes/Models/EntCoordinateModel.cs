/*
 * Coordinates for a firm address, keyed by company, firm and address codes and tied to a task; it
 * does not extend BaseModel, so it has only creation audit fields.
 */
using System;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class EntCoordinateModel
    {
        public long Id { get; set; }
        public DateTime? CreatedAt { get; set; }
        public long? CreatedBy { get; set; }
        public string CompanyCode { get; set; }
        public string FirmCode { get; set; }
        public string AddressCode { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public decimal Status { get; set; }
        public long TaskId { get; set; }
    }
}
