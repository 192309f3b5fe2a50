/*
 * Vehicle record with licence plate and a nested Vehicles list; IsDeleted is redeclared with new,
 * hiding BaseModel's.
 */
using System.Collections.Generic;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class VehicleModel : BaseModel
    {
        public List<VehicleModel> Vehicles { get; set; }
        public string LicencePlate { get; set; }
        public new bool IsDeleted { get; set; }
    }
}
