/*
 * Task record on top of BaseModel with start and target firm and address data, coordinates,
 * expected and actual delivery dates, quantities, documents, item lines and related tasks, plus
 * flags and labels used by the UI. The constructor gives the four collection properties empty
 * lists so callers can add to them without null checks, while SelectedTasks is a field initialised
 * inline. Several read-only properties join two string fields for display.
 */
using System;
using System.Collections.Generic;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class TaskModel : BaseModel
    {
        public TaskModel()
        {
            // When Newtonsoft reads JSON, omitted keys leave these lists empty, while an explicit
            // null replaces them with null.
            RelatedTasks = new List<TaskModel>();
            RelatedTaskIds = new List<long>();
            Documents = new List<DocumentModel>();
            TaskDetails = new List<TaskDetailModel>();
        }
        public string No { get; set; }
        public int ToplamMiktar { get; set; }
        public int TeslimMiktar { get; set; }

        public string Type { get; set; }
        /// <summary>
        /// Joins No and Type with one space, e.g. "T1" and "A" give "T1 A"; null parts become empty
        /// strings.
        /// </summary>
        public string NoType { get { return No + " " + Type; } }
        /// <summary>
        /// These two flags start true; the other bools default to false.
        /// </summary>
        public bool detailButtonVisible { get; set; } = true;
        public bool checkUpdateTaskThird { get; set; } = true;
        public int SequenceNumber { get; set; }
        public long HeightTask { get; set; }
        public Color BackColor { get; set; }
        /// <summary>
        /// A public field rather than a property: Newtonsoft still serialises it, but Xamarin.Forms
        /// bindings resolve properties only.
        /// </summary>
        public List<TaskModel> SelectedTasks = new List<TaskModel>();
        public decimal Weight { get; set; }
        public List<TaskDetailModel> TaskDetails { get; set; }
        public int Index { get; set; }
        public decimal VolumetricWeight { get; set; }
        public int NumberOfPackages { get; set; }
        public decimal Volume { get; set; }
        public string CarColor { get; set; }
        public decimal Status { get; set; }
        public DateTime? ExpectedDeliveryDate { get; set; }
        public string TargetFirm { get; set; }
        public string TargetAddress { get; set; }
        public string FirmPhoneNo1 { get; set; }
        public string FirmPhoneNo2 { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public DateTime? ActualDeliveryDate { get; set; }
        public string Consignee { get; set; }
        public decimal DeliveryPointLongitude { get; set; }
        public decimal DeliveryPointLatitude { get; set; }
        public long WorkOrder_Id { get; set; }
        public long LateDeliveryReason_Id { get; set; }
        public long NotDeliveredReason_Id { get; set; }
        public string RefNo { get; set; }
        public List<TaskModel> RelatedTasks { get; set; }
        public List<long> RelatedTaskIds { get; set; }
        /// <summary>
        /// Stored values set from the payload, not derived from RelatedTasks, so keeping them in
        /// step is up to the code that fills them.
        /// </summary>
        public int RelatedTasksCount { get; set; }
        public string RelatedTasksNo { get; set; }
        public bool RelatedTasksVisibility { get; set; }
        public string ApprovalStatus { get; set; }
        public bool GPSLocationVisibility { get; set; }
        public List<DocumentModel> Documents { get; set; }
        public string StartFirm { get; set; }
        public string StartAddress { get; set; }
        /// <summary>
        /// Counters held apart from the Documents list, not computed from Documents.Count.
        /// </summary>
        public int Document_Count { get; set; }
        public int ReqDocument_Count { get; set; }
        public string StartFirmState { get; set; }
        public string StartFirmCity { get; set; }
        /// <summary>
        /// Joins state and city with a hyphen, e.g. "A" and "B" give "A-B"; with both null it still
        /// returns "-".
        /// </summary>
        public string StartFirmStateCity { get { return StartFirmState + "-" + StartFirmCity; } }
        public string TargetFirmState { get; set; }
        public string TargetFirmCity { get; set; }
        public string TargetFirmStateCity { get { return TargetFirmState + "-" + TargetFirmCity; } }
        public string TaxNumber { get; set; }
        public int ShippingOrder { get; set; }
        public string TargetAddress1 { get; set; }
        public string TargetAddress2 { get; set; }
        public string TargetAddress3 { get; set; }
        public string CompanyCode { get; set; }
        public string TargetFirmCode { get; set; }
        public string TargetAddressCode { get; set; }
        /// <summary>
        /// Nullable bytes, so an absent value reads as null rather than 0.
        /// </summary>
        public byte? sendWMSstat { get; set; }
        public byte? OperationType { get; set; }
        public string Label_ButtonTaskDelivery { get; set; }
        public string Label_ButtonNonDeliverableTask { get; set; }
        public string Label_ButtonSkuDelivery { get; set; }
        public bool checkAndDeliver { get; set; }
        public bool isDelivered { get; set; } = false;
        public bool isCheckBoxEnable { get; set; } = false;
        public bool allChecked { get; set; }
        public int selCheckBoxWidth { get; set; }
        public bool IsBarcodeRead { get; set; }
    }
}
