// Stand-in: the device state that the phone program (stubs/AndroidHost) sets and the Android,
// Essentials and plug-in stand-ins read: the data folder, the granted permissions, the GPS
// position and the picture the camera or gallery gives next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIn
{
    public static class Phone
    {
        static string _dataDir;

        /// <summary>The phone's data folder (preferences, Android id, granted permissions).</summary>
        public static string DataDir
        {
            get { return _dataDir ?? (DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ellevel-phone")); }
            set { _dataDir = value; Directory.CreateDirectory(value); }
        }

        /// <summary>Where the printed lines go (notifications, App Center, opened URIs).</summary>
        public static Action<string> Print = Console.WriteLine;

        /// <summary>The GPS fix; null while the GPS is off.</summary>
        public static (double Latitude, double Longitude)? Position { get; private set; }

        public static event Action PositionChanged;

        public static void SetPosition(double? latitude, double? longitude)
        {
            Position = latitude.HasValue && longitude.HasValue ? (latitude.Value, longitude.Value) : ((double, double)?)null;
            PositionChanged?.Invoke();
        }

        /// <summary>The picture the camera or the gallery returns next; taken once.</summary>
        public static string NextPhoto { get; set; }

        public static string TakePhoto()
        {
            var path = NextPhoto;
            NextPhoto = null;
            return path;
        }

        static string PermissionsFile => Path.Combine(DataDir, "permissions");

        public static bool IsGranted(string permission)
        {
            return File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);
        }

        /// <summary>The phone grants every permission it is asked for and remembers it.</summary>
        public static bool[] RequestPermissions(string[] permissions)
        {
            Print("permissions asked: " + string.Join(", ", permissions));
            var granted = new HashSet<string>(File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : new string[0]);
            granted.UnionWith(permissions);
            File.WriteAllLines(PermissionsFile, granted);
            return permissions.Select(p => true).ToArray();
        }

        public static string ReadFile(string name)
        {
            var path = Path.Combine(DataDir, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteFile(string name, string text)
        {
            File.WriteAllText(Path.Combine(DataDir, name), text);
        }
    }
}
