namespace Ellevel.MTS.MobileApp.Codes.Models
{
    /// <summary>
    /// Work order statuses 0 to 3 (open, in progress, closed, paused) are written as numbers by
    /// the pages; cancel follows them.
    /// </summary>
    public enum WorkOrderStatusEnum
    {
        Cancel = 4
    }
}
