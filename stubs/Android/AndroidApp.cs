// Stand-in of the Android app model the head calls: activities and services with their lifecycle,
// the [Activity]/[Service] attributes, intents and pending intents, the alarm manager, bundles,
// notifications, the log and the manifest's permission names. The system side (which activity
// runs, which service is started, the alarms kept, the notifications shown) is StandIn.Os.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Activity : Context
    {
        public Application Application => (Application)global::Android.App.Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>The hardware back: an activity finishes unless it handles the key.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish()
        {
            StandIn.Os.Finish(this);
        }

        /// <summary>Finishes this activity and every one below it in the task.</summary>
        public void FinishAffinity()
        {
            StandIn.Os.FinishAll();
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000, OneShot = 0x40000000 }

    /// <summary>An intent handed to the system to start later: an activity or a service.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent { get; private set; }
        internal bool ForService { get; private set; }
        internal int RequestCode { get; private set; }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent, ForService = true, RequestCode = requestCode };
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent, ForService = false, RequestCode = requestCode };
        }

        /// <summary>Same kind, request code and target: the system treats them as one.</summary>
        internal bool SameAs(PendingIntent other)
        {
            return ForService == other.ForService && RequestCode == other.RequestCode && Intent.Component == other.Intent.Component;
        }

        internal void Send()
        {
            if (ForService)
                StandIn.Os.StartService(Intent);
            else
                StandIn.Os.StartActivity(Intent);
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Keeps the alarms set; the phone fires them (its `alarm` command).</summary>
    public sealed class AlarmManager : Java.Lang.Object
    {
        readonly List<PendingIntent> _alarms = new List<PendingIntent>();

        internal IReadOnlyList<PendingIntent> Set => _alarms;

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            _alarms.RemoveAll(a => a.SameAs(operation));
            _alarms.Add(operation);
            StandIn.Phone.Print($"alarm set: {operation.Intent.Component?.Name} every {intervalMillis / 1000} s");
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal string Title { get; set; }
        internal string Text { get; set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context)
        {
            return new NotificationManager();
        }

        /// <summary>The phone shows the notification: it prints its title and text.</summary>
        public void Notify(int id, Notification notification)
        {
            StandIn.Phone.Print($"notification: {notification.Title} | {notification.Text}");
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(Intent original)
        {
            Component = original.Component;
            Flags = original.Flags;
        }

        /// <summary>The activity or service class the intent starts.</summary>
        internal Type Component { get; }

        internal ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Util
{
    /// <summary>The log: the phone prints each line.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            StandIn.Phone.Print($"log D/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
