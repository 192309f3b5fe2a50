// Stand-in of the Google Play services location-settings calls the periodic location task makes:
// the settings check answers "resolution required" while the phone's GPS is off.
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Gms.Common.Apis
{
    /// <summary>
    /// Imitates the Play services location-settings check: the status code is 0 with a GPS fix and
    /// ResolutionRequired without one.
    /// </summary>
    public class Api : Java.Lang.Object
    {
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public Builder AddApi(Api api) => this;

            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }

    public class Statuses : Java.Lang.Object
    {
        public int StatusCode { get; internal set; }

        /// <summary>Shows the dialog that asks to turn location on.</summary>
        public void StartResolutionForResult(Activity activity, int requestCode)
        {
            StandIn.Phone.Print("dialog: turn on location");
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public static class LocationSettingsStatusCodes
    {
        public const int ResolutionRequired = 6;
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetPriority(int priority) => this;
    }

    public class LocationSettingsRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddLocationRequest(LocationRequest request) => this;

            public Builder SetAlwaysShow(bool show) => this;

            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public class LocationSettingsResult : Java.Lang.Object
    {
        public Statuses Status { get; internal set; }
    }

    public class SettingsApi : Java.Lang.Object
    {
        public Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest request)
        {
            // Client and request are ignored, unlike Play services, which judges the request
            // against the device's location settings.
            var code = StandIn.Phone.Position.HasValue ? 0 : LocationSettingsStatusCodes.ResolutionRequired;
            return Task.FromResult(new LocationSettingsResult { Status = new Statuses { StatusCode = code } });
        }
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();

        public static SettingsApi SettingsApi { get; } = new SettingsApi();
    }
}
