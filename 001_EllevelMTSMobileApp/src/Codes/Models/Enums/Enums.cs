namespace Ellevel.MTS.MobileApp.Codes.Models.Enums
{
    /// <summary>
    /// Status and type values as the server stores them; pages compare them after casting.
    /// </summary>
    public static class Enums
    {
        public enum WorkOrderStatus
        {
            Open = 0,
            InProgress = 1,
            Closed = 2,
            Paused = 3
        }

        public enum OperationTypeEnum
        {
            Delivery = 0,
            Gathering = 1
        }

        public enum TaskStatus
        {
            Open = 0,
            InProgress = 1,
            Completed = 2
        }
    }
}
