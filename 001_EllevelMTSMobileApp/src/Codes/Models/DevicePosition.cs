/*
 * Holds a device's latitude and longitude as decimal values.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class DevicePosition
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }
}
