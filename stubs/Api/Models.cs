// Stand-in of the back end's records. Property names are the JSON keys the app's models in
// 001_EllevelMTSMobileApp/src/Codes/Models bind with Newtonsoft's default naming.
namespace StubApi;

public class Driver
{
    public long Id { get; set; }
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
    public string DeviceId { get; set; }
}

public class Vehicle
{
    public long Id { get; set; }
    public string LicencePlate { get; set; }
    public long Driver_Id { get; set; }
    public bool IsDeleted { get; set; }
}

public class WorkOrder
{
    public long Id { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public long? UpdatedBy { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime? ActualDeliveryDate { get; set; }
    public decimal Status { get; set; }
    public byte? OperationType { get; set; }
    public int? branch_id { get; set; }
    public string CompanyCode { get; set; }
    public string SevkNo { get; set; }
    public string Note { get; set; }
    public string Appointer { get; set; }
    public string AppointerPhoneNo { get; set; }
    public string StartFirm { get; set; }
    public string StartAddress { get; set; }
    public string State { get; set; }
    public string City { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public long Vehicle_Id { get; set; }
    public long User_Id { get; set; }
    public bool UseDynamicRouting { get; set; }
    public int? TotalDistance { get; set; }
    // Filled when the order is sent out, never stored.
    public int? TaskCount { get; set; }
    public int? GroupedTaskCount { get; set; }
    public decimal TotalWeight { get; set; }
    public decimal TotalVolumetricWeight { get; set; }
    public int TotalNumberOfPackages { get; set; }
    public string TargetFirmState { get; set; }
    public string TargetFirmCity { get; set; }
    public string ent_LicencePlate { get; set; }
    public string ent_DriverName { get; set; }
    public List<WorkTask> Tasks { get; set; }

    public WorkOrder Copy() => (WorkOrder)MemberwiseClone();
}

public class WorkTask
{
    public long Id { get; set; }
    public long WorkOrder_Id { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public long? UpdatedBy { get; set; }
    public string No { get; set; }
    public string Type { get; set; }
    public string RefNo { get; set; }
    public decimal Status { get; set; }
    public int ShippingOrder { get; set; }
    public int SequenceNumber { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime? ActualDeliveryDate { get; set; }
    public string StartFirm { get; set; }
    public string StartAddress { get; set; }
    public string StartFirmState { get; set; }
    public string StartFirmCity { get; set; }
    public string CompanyCode { get; set; }
    public string TargetFirmCode { get; set; }
    public string TargetAddressCode { get; set; }
    public string TargetFirm { get; set; }
    public string TargetAddress { get; set; }
    public string TargetAddress3 { get; set; }
    public string State { get; set; }
    public string City { get; set; }
    public string FirmPhoneNo1 { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public decimal DeliveryPointLatitude { get; set; }
    public decimal DeliveryPointLongitude { get; set; }
    public string Consignee { get; set; }
    public long LateDeliveryReason_Id { get; set; }
    public long NotDeliveredReason_Id { get; set; }
    public bool IsBarcodeRead { get; set; }
    public string ApprovalStatus { get; set; }
    public decimal Weight { get; set; }
    public decimal VolumetricWeight { get; set; }
    public decimal Volume { get; set; }
    public int NumberOfPackages { get; set; }
    public List<TaskLine> TaskDetails { get; set; } = new();
    // Filled when the task is sent out, never stored.
    public byte? OperationType { get; set; }
    public List<Document> Documents { get; set; }
    public int Document_Count { get; set; }
    public int ReqDocument_Count { get; set; }
    public List<WorkTask> RelatedTasks { get; set; }
    public List<long> RelatedTaskIds { get; set; }
    public int RelatedTasksCount { get; set; }
    public string RelatedTasksNo { get; set; }
    public bool RelatedTasksVisibility { get; set; }

    public WorkTask Copy() => (WorkTask)MemberwiseClone();
}

/// <summary>An SKU line of a task (the app's TaskDetailModel).</summary>
public class TaskLine
{
    public long Id { get; set; }
    public long Task_Id { get; set; }
    public int Index { get; set; }
    public string Kalem_no { get; set; }
    public string Sku { get; set; }
    public string Sku_tanim { get; set; }
    public string Sku_barcode { get; set; }
    public string Koli_no { get; set; }
    public string Koli_barkod { get; set; }
    public string Lot1 { get; set; }
    public string Lot2 { get; set; }
    public string Lot3 { get; set; }
    public decimal Sip_miktar { get; set; }
    public decimal Teslim_miktar { get; set; }
    public long MissingDetail_ReasonId { get; set; }
    public string MissingDetail_ReasonDesc { get; set; }
    public int Status { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public long? UpdatedBy { get; set; }
}

public class Document
{
    public long Id { get; set; }
    public DateTime? CreatedAt { get; set; }
    public long Task_Id { get; set; }
    /// <summary>0 damage report, 1 delivery area, 2 waybill (counted in ReqDocument_Count).</summary>
    public decimal Type { get; set; }
    public string Name { get; set; }
    public string DocNumber { get; set; }
    public string Base64StringImage { get; set; }
}

public class Reason
{
    public long Id { get; set; }
    public string Description { get; set; }
    public long? EllevelNedenKod { get; set; }
    public bool CreateInboundRow { get; set; }
}

public class SysParameter
{
    public long id { get; set; }
    public string parametre_kod { get; set; }
    public string parametre_tip { get; set; }
    public string sirket_kod { get; set; }
    public int branch_id { get; set; }
    public string hareket_kod { get; set; }
    public int parametre_deger { get; set; }
    public string aciklama { get; set; }
    public DateTime credate { get; set; }
    public DateTime upddate { get; set; }
}

public class VehicleLog
{
    public long Id { get; set; }
    public DateTime? CreatedAt { get; set; }
    public decimal MovementType { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public long Vehicle_Id { get; set; }
    public long User_Id { get; set; }
    public long WorkOrder_Id { get; set; }
    public long? Task_Id { get; set; }
    public int? StopDeliveryReasonId { get; set; }
}

public class EntCoordinate
{
    public long Id { get; set; }
    public DateTime? CreatedAt { get; set; }
    public long? CreatedBy { get; set; }
    public string CompanyCode { get; set; }
    public string FirmCode { get; set; }
    public string AddressCode { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public decimal Status { get; set; }
    public long TaskId { get; set; }
}

public class LogLine
{
    public DateTime At { get; set; }
    public string Operation { get; set; }
    public string Message { get; set; }
    public bool IsError { get; set; }
    public string DocumentNo { get; set; }
}

/// <summary>The envelope some services read: status 0 is success, otherwise message says why.</summary>
public class Result
{
    public int status { get; set; }
    public string message { get; set; }
    public object data { get; set; }
}
