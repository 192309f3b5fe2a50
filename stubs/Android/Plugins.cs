// Stand-in of the device plug-ins that are not served: Plugin.Geolocator, Plugin.Connectivity,
// Plugin.Media and Plugin.Permissions. The phone (StandIn.Phone) gives the GPS fix, the
// pictures and the permission answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Imitates the Geolocator, Connectivity, Media and Permissions plug-ins over StandIn.Phone:
    /// positions come from its GPS fix, photos from its next picture, and permission requests from
    /// its answers, which grant everything.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<Position> GetLastKnownLocationAsync();
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();

        /// <summary>A new boot of the phone starts the app's process afresh: nothing listens.</summary>
        internal static void Reset() => ((Geolocator)Current).Reset();

        class Geolocator : IGeolocator
        {
            public void Reset()
            {
                IsListening = false;
                PositionChanged = null;
            }

            public Geolocator()
            {
                StandIn.Phone.PositionChanged += () =>
                {
                    var fix = Fix();
                    if (IsListening && fix != null)
                        PositionChanged?.Invoke(this, new PositionEventArgs(fix));
                };
            }

            static Position Fix()
            {
                var p = StandIn.Phone.Position;
                return p.HasValue ? new Position { Latitude = p.Value.Latitude, Longitude = p.Value.Longitude } : null;
            }

            public double DesiredAccuracy { get; set; }
            public bool IsGeolocationAvailable => true;
            public bool IsGeolocationEnabled => StandIn.Phone.Position.HasValue;
            public bool IsListening { get; private set; }
            public event EventHandler<PositionEventArgs> PositionChanged;

            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                var fix = Fix();
                // The timeout and token are ignored here: without a fix this fails at once, where
                // the plug-in waits for a fix.
                return fix != null ? Task.FromResult(fix) : Task.FromException<Position>(new TimeoutException("No position"));
            }

            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Fix());

            public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
            {
                // Minimum time and distance are ignored here, so while listening every position
                // the phone sets is raised, unlike the plug-in, which filters updates by them.
                IsListening = true;
                return Task.FromResult(true);
            }

            public Task<bool> StopListeningAsync()
            {
                IsListening = false;
                return Task.FromResult(true);
            }
        }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();

        public class Connectivity
        {
            /// <summary>
            /// Always true in this stub, unlike the plug-in, which reports the real network state.
            /// </summary>
            public bool IsConnected => true;

            public async Task<bool> IsReachable(string host, int msTimeout = 5000)
            {
                try
                {
                    using (var client = new System.Net.Sockets.TcpClient())
                    {
                        var uri = new Uri(host);
                        var connect = client.ConnectAsync(uri.Host, uri.Port);
                        return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }

    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();

        public class Media
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            static Task<MediaFile> Next()
            {
                // No camera or gallery screen opens here: the phone's next picture is handed over
                // once, and null comes back when none is set.
                var path = StandIn.Phone.TakePhoto();
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }

            public Task<MediaFile> PickPhotoAsync() => Next();

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Next();
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        static string AndroidName(Permission permission)
            => permission == Permission.Camera ? "android.permission.CAMERA" : "android.permission.WRITE_EXTERNAL_STORAGE";

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            => Task.FromResult(StandIn.Phone.IsGranted(AndroidName(permission)) ? PermissionStatus.Granted : PermissionStatus.Denied);

        /// <summary>Requests here are answered at once (StandIn.Phone), so no request waits for
        /// the activity's result.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            // No dialog is shown here: the phone grants every permission at once and stores it, so
            // Denied never comes back from this call.
            var granted = StandIn.Phone.RequestPermissions(permissions.Select(AndroidName).ToArray());
            return Task.FromResult(permissions.Select((p, i) => (p, i)).ToDictionary(x => x.p, x => granted[x.i] ? PermissionStatus.Granted : PermissionStatus.Denied));
        }
    }
}
