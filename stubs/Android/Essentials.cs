// Stand-in of Xamarin.Essentials (its served netstandard build throws for every device call):
// the members the app calls, answered by the phone (StandIn.Phone).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// A fixed name and version (13.0) in this stub; Essentials reports the phone's own device
        /// name and OS version.
        /// </summary>
        public static string Name => "AndroidHost";
        public static Version Version => new Version(13, 0);
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Fixed at 1080 by 1920 here, whatever the phone; Essentials reads the size of the actual
        /// display.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }

    public static class Vibration
    {
        public static void Vibrate() => StandIn.Phone.Print("vibrate");
        public static void Vibrate(TimeSpan duration) => StandIn.Phone.Print($"vibrate {duration.TotalMilliseconds} ms");
    }

    public class Placemark
    {
    }

    public static class Geocoding
    {
        /// <summary>
        /// Always empty in this stub, whereas Essentials reverse-geocodes the coordinates through
        /// the platform's geocoder.
        /// </summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
            => Task.FromResult<IEnumerable<Placemark>>(new List<Placemark>());
    }

    /// <summary>Key/value pairs kept in the phone's data folder.</summary>
    public static class Preferences
    {
        const string FileName = "preferences.json";

        static Dictionary<string, string> Load()
        {
            var text = StandIn.Phone.ReadFile(FileName);
            return text == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
        }

        public static string Get(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            var all = Load();
            all[key] = value;
            StandIn.Phone.WriteFile(FileName, JsonConvert.SerializeObject(all));
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract string[] AndroidPermissions { get; }
        }

        public class StorageRead : BasePermission
        {
            public override string[] AndroidPermissions => new[] { "android.permission.READ_EXTERNAL_STORAGE" };
        }

        public class Media : BasePermission
        {
            public override string[] AndroidPermissions => new[] { "android.permission.READ_MEDIA_IMAGES" };
        }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(Array.TrueForAll(new T().AndroidPermissions, StandIn.Phone.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            var granted = StandIn.Phone.RequestPermissions(new T().AndroidPermissions);
            return Task.FromResult(Array.TrueForAll(granted, g => g) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }
}
