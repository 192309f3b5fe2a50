/*
 * Driver record on top of BaseModel: identity, contact and login fields, type and status values,
 * and the ids of the selected vehicle and work order.
 */
using Ellevel.MTS.MobileApp.Codes.Helpers;
using System;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class DriverModel : BaseModel
    {
        public int company_id { get; set; }
        public string TCKN { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public int Type { get; set; }
        public string State { get; set; }
        public decimal Status { get; set; }
        public string ApprovalStatus { get; set; }
        public string FavouriteTeam { get; set; }
        public string FavouriteColor { get; set; }
        /// <summary>
        /// Joins the two names with one space; a null part becomes empty, so a missing LastName
        /// leaves a trailing space.
        /// </summary>
        public string FirstLastName { get { return FirstName + " " + LastName; } }
        public long SelectedVehicle_Id { get; set; }
        public long SelectedWorkOrder_Id { get; set; }
        public string ConnectedApi { get; set; }
        public string DeviceId { get; set; }
    }
}
