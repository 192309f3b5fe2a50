/*
 * Saves the device's current position as a vehicle transaction log entry for the logged-in user's
 * selected vehicle. ExecutePost hands SaveLocation to the thread pool. SaveLocation
 * reverse-geocodes the vehicle's last stored location, then takes a position from the Geolocator's
 * last known fix or, failing that, from GeoLocationService. When neither yields coordinates, it
 * checks the Google Play location settings and returns without saving. Otherwise it sends a log
 * model built from the position and App.LoggedInUser ids to VehicleTransactionLogService.Create,
 * and reports a failure of that step to App Center Analytics.
 */
using Android.App;
using Android.Util;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ellevel.MTS.MobileApp.Android.Helpers
{
    public class BackgroundTask
    {
        /// <summary>
        /// The token is passed only to Task.Run, so it can stop the work from being scheduled but
        /// does not reach SaveLocation once it runs.
        /// </summary>
        public async Task ExecutePost(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                SaveLocation();
            }, token);


        }

        /// <summary>
        /// Both services are created per BackgroundTask instance, and PeriodicLocationService makes
        /// a new instance on every start.
        /// </summary>
        VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        GeoLocationService _geoLocationService = new GeoLocationService();

        public async void SaveLocation()
        {
            Log.Debug("BackgroundTask", DateTime.Now.ToString("yyyy'-'MM'-'dd' T 'HH':'mm':'ss") + "   SaveLocation Runing...");

            VehicleTransactionLogModel lastVehicleLocation = new VehicleTransactionLogModel();
            // App.LoggedInUser must already be set, since its SelectedVehicle_Id is read here and
            // its ids are read again when the model is built.
            lastVehicleLocation = await _vehicleTransactionLogService.FindLocationByVehicleId(App.LoggedInUser.SelectedVehicle_Id);

            // An empty model replaces a missing record so the coordinate reads below still have an
            // object to work on.
            if (lastVehicleLocation == null)
            {
                lastVehicleLocation = new VehicleTransactionLogModel();
            }

            await Geocoding.GetPlacemarksAsync(Convert.ToDouble(lastVehicleLocation.Latitude), Convert.ToDouble(lastVehicleLocation.Longitude));

            var locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 50;

            Plugin.Geolocator.Abstractions.Position position = null;
            // The platform caches the last known fix, and the result can be null, for example when
            // no fix has been taken yet.
            position = await locator.GetLastKnownLocationAsync();
            if (position == null)
            {
                var _coordinates = await _geoLocationService.GetLocationFromDevice();
                // Both sources came back empty, so instead of saving, the code checks whether the
                // device's location settings meet a high-accuracy request.
                if (_coordinates == null)
                {
                    try
                    {
                        var activity = Xamarin.Essentials.Platform.AppContext;
                        var apiclient = new global::Android.Gms.Common.Apis.GoogleApiClient.Builder(activity)
                          .AddApi(global::Android.Gms.Location.LocationServices.API)
                          .Build();

                        apiclient.Connect();
                        var request = global::Android.Gms.Location.LocationRequest.Create();
                        request.SetPriority(global::Android.Gms.Location.LocationRequest.PriorityHighAccuracy);

                        var builder = new global::Android.Gms.Location.LocationSettingsRequest.Builder()
                          .AddLocationRequest(request);
                        builder.SetAlwaysShow(false);

                        // The result tells whether the settings already satisfy the request or
                        // could be changed by the user through a system dialog.
                        var result = await global::Android.Gms.Location.LocationServices.SettingsApi
                          .CheckLocationSettingsAsync(apiclient, builder.Build());
                        apiclient.Disconnect();
                        if (result.Status.StatusCode == global::Android.Gms.Location.LocationSettingsStatusCodes.ResolutionRequired)
                        {
                            // The dialog needs the activity on screen; with none the call throws
                            // and the catch ends the run.
                            result.Status.StartResolutionForResult(Xamarin.Essentials.Platform.CurrentActivity, 0);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    // No entry is written on this path, even after the dialog is shown; a later
                    // alarm-triggered run starts over.
                    return;
                }

                // Device coordinates are wrapped in a Position so both sources share the save step
                // below.
                position = new Plugin.Geolocator.Abstractions.Position { Longitude = Convert.ToDouble(_coordinates.Longitude), Latitude = Convert.ToDouble(_coordinates.Latitude) };
            }

            try
            {
                // Movement type is the fixed value 4, and CreatedAt uses local device time.
                VehicleTransactionLogModel _model = new VehicleTransactionLogModel()
                {
                    MovementType = Convert.ToDecimal(4m),

                    Longitude = Convert.ToDecimal(position.Longitude),
                    Latitude = Convert.ToDecimal(position.Latitude),

                    CreatedAt = DateTime.Now,

                    Vehicle_Id = App.LoggedInUser.SelectedVehicle_Id,
                    User_Id = App.LoggedInUser.Id,
                    WorkOrder_Id = App.LoggedInUser.SelectedWorkOrder_Id
                };

                await _vehicleTransactionLogService.Create(_model);
            }
            catch (Exception ex)
            {
                // The event carries the class and method names, local time and the exception
                // message.
                Dictionary<string, string> _error = new Dictionary<string, string>();
                _error.Add("Page", nameof(BackgroundTask));
                _error.Add("Method", nameof(BackgroundTask.SaveLocation));
                _error.Add("UserCode", "");
                _error.Add("CreatedAt", DateTime.Now.ToString());
                _error.Add("Message", ex.Message);

                Analytics.TrackEvent(nameof(BackgroundTask), _error);
            }
        }
    }
}
