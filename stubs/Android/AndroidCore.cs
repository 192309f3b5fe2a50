// Stand-in of the Android platform members the app calls: the context (application context,
// system services, starting activities), the secure Android id and the package manager, which
// reads versionName/versionCode from the app's AndroidManifest.xml copied beside the program.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content
{
    public class ContentResolver
    {
    }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Context ApplicationContext => global::Android.App.Application.Context;

        public Java.Lang.Object GetSystemService(string name)
        {
            // Any name other than alarm gives null in this stub, unlike Android, which returns a
            // service for each system service name, such as notification.
            return name == AlarmService ? StandIn.Os.Alarms : null;
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public void StartActivity(Intent intent)
        {
            StandIn.Os.StartActivity(intent);
        }

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public string PackageName => PackageManager.Manifest.Attribute("package")?.Value;
    }
}

namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        /// <summary>
        /// packageName and flags are ignored here, so any name gives this app's manifest; Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            return new PackageInfo
            {
                VersionName = manifest.Attribute(AndroidNs + "versionName")?.Value,
                VersionCode = int.Parse(manifest.Attribute(AndroidNs + "versionCode")?.Value ?? "0")
            };
        }
    }
}

namespace Android.App
{
    public class Application : Content.Context
    {
        public static Content.Context Context { get; set; } = new Application();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The Android id is made once per data folder and kept there.</summary>
            public static string GetString(Content.ContentResolver resolver, string name)
            {
                var value = StandIn.Phone.ReadFile(name);
                if (value == null)
                {
                    value = Guid.NewGuid().ToString("N").Substring(0, 16);
                    StandIn.Phone.WriteFile(name, value);
                }
                return value;
            }
        }
    }
}
