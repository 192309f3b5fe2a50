/*
 * Work order record on top of BaseModel: expected and actual dates, status, start firm, assigned
 * vehicle and user, load totals, display colours and labels, and the list of TaskModel entries,
 * which the constructor sets to an empty list.
 */
using System.Collections.Generic;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class WorkOrderModel : BaseModel
    {
        public WorkOrderModel()
        {
            Tasks = new List<TaskModel>();
        }
        public System.DateTime? ExpectedDeliveryDate { get; set; }
        public decimal Status { get; set; }
        public string Note { get; set; }
        public string Appointer { get; set; }
        public string CompanyParameter { get; set; }
        public string AppointerPhoneNo { get; set; }
        public string LabelColor { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public string StartFirm { get; set; }
        public string StartAddress { get; set; }
        public long Vehicle_Id { get; set; }
        public List<TaskModel> Tasks { get; set; }
        /// <summary>
        /// Totals stored as received, not computed from Tasks.
        /// </summary>
        public decimal TotalWeight { get; set; }
        public decimal TotalVolumetricWeight { get; set; }
        public int TotalNumberOfPackages { get; set; }
        public long HeightTask { get; set; }
        public string TargetFirmState { get; set; }
        public string TargetFirmCity { get; set; }
        public string WorkOrderStatus { get; set; }
        public string WorkOrderStatusColor { get; set; }
        public string WorkOrderTypeColor { get; set; }
        /// <summary>
        /// Nullable counts and distance, so a missing value stays null instead of 0.
        /// </summary>
        public int? TaskCount { get; set; }
        public int? GroupedTaskCount { get; set; }
        public System.DateTime? ActualDeliveryDate { get; set; }
        public int? TotalDistance { get; set; }
        public long User_Id { get; set; }
        public bool UseDynamicRouting { get; set; }
        public string TargetAddress3 { get; set; }
        public string UpdaterName { get; set; }
        public string CreatorName { get; set; }
        public string SevkNo { get; set; }
        /// <summary>
        /// Differs from CompanyParameter only by case; Newtonsoft binds an exact-case key first, so
        /// each key fills its own property and serialisation writes both.
        /// </summary>
        public string companyParameter { get; set; }
        public long? EllevelId { get; set; }
        public string CompanyCode { get; set; }

        public long? Reference_WorkorderId { get; set; }
        public string ent_LicencePlate { get; set; }
        public string ent_DriverName { get; set; }
        /// <summary>
        /// Nullable byte; Label_OperationType is a separate string, not derived from it.
        /// </summary>
        public byte? OperationType { get; set; }
        public string Label_OperationType { get; set; }
        public bool isRequireDocLoad { get; set; }
        public int? branch_id { get; set; }

    }
}
