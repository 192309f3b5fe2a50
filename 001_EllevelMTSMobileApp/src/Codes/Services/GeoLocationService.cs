/*
 * Reads one position from the device through Plugin.Geolocator and returns it as decimal latitude
 * and longitude. It returns null when location is off or unavailable, when no fix arrives within
 * five seconds, or after a logged error.
 */
using System;
using Ellevel.MTS.MobileApp.Codes.Models;
using Plugin.Geolocator;
using System.Threading.Tasks;
using Ellevel.MTS.MobileApp.Codes.Interfaces;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class GeoLocationService
    {
        LogService _logService;
        /// <summary>
        /// One DevicePosition is reused, so every successful call returns the same object with its
        /// values overwritten.
        /// </summary>
        DevicePosition _devicePosition;
        public GeoLocationService()
        {
            _logService = new LogService();
            _devicePosition = new DevicePosition();
        }
        public async Task<DevicePosition> GetLocationFromDevice()
        {
            try
            {
                var locator = CrossGeolocator.Current;

                // Both checks must pass. Otherwise no request is made and null is returned.
                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    locator.DesiredAccuracy = 50;

                    //5 saniye boyunca alınamazsa , location değeri null gelsin.
                    var position = await locator.GetPositionAsync(timeout: TimeSpan.FromSeconds(5));

                    if (position.Latitude != null && position.Longitude != null)
                    {
                        _devicePosition.Latitude = Convert.ToDecimal(position.Latitude);
                        _devicePosition.Longitude = Convert.ToDecimal(position.Longitude);

                        return _devicePosition;
                    }
                    else { return null; }
                }
                else { return null; }
            }
            catch (Exception ex)
            {
                _logService.AddLogAsync("Get location", ex.Message, true);
                return null;
            }
        }
    }
}
