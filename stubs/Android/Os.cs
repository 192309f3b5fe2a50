// Stand-in of the Android system side: the activities running (started as Android starts them,
// on the main loop after the current callback), the services started, the alarms kept, the
// permission dialogs (answered by StandIn.Phone) and the program's end when no activity is left.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace StandIn
{
    public static class Os
    {
        static readonly List<Activity> _activities = new List<Activity>();
        static readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        static int _startId;

        public static AlarmManager Alarms { get; private set; } = new AlarmManager();

        /// <summary>Activities of the task, the one on screen last.</summary>
        public static IReadOnlyList<Activity> Activities => _activities;

        /// <summary>True once the last activity has finished: the phone program ends.</summary>
        public static bool Finished { get; private set; }

        /// <summary>A fresh boot: no activity, service or alarm.</summary>
        public static void Reset()
        {
            _activities.Clear();
            _services.Clear();
            Alarms = new AlarmManager();
            Finished = false;
            global::Android.App.Application.Context = new global::Android.App.Application();
            Plugin.Geolocator.CrossGeolocator.Reset();
        }

        /// <summary>The activity the launcher starts: the one marked MainLauncher = true.</summary>
        public static Type FindLauncher(IEnumerable<Assembly> assemblies)
        {
            return assemblies.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>Starts an activity now: created, started and resumed; an activity marked
        /// NoHistory that was on screen finishes as it leaves.</summary>
        public static void Launch(Type type)
        {
            var previous = _activities.LastOrDefault();
            var activity = (Activity)Activator.CreateInstance(type);
            _activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                _activities.Remove(previous);
        }

        internal static void StartActivity(Intent intent)
        {
            MainLoop.Instance.Post(_ =>
            {
                if (!Finished)
                    Launch(intent.Component);
            }, null);
        }

        /// <summary>Creates the service once and hands it the start command, on the main loop.</summary>
        internal static void StartService(Intent intent)
        {
            MainLoop.Instance.Post(_ =>
            {
                if (!_services.TryGetValue(intent.Component, out var service))
                    _services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                service.OnStartCommand(intent, 0, ++_startId);
            }, null);
        }

        /// <summary>Fires every alarm set: each starts what its pending intent names.</summary>
        public static void FireAlarms()
        {
            if (Alarms.Set.Count == 0)
                Phone.Print("no alarm set");
            foreach (var alarm in Alarms.Set.ToList())
                alarm.Send();
        }

        /// <summary>The permission dialog: the phone answers (StandIn.Phone) and the activity gets
        /// the result after the current callback, as on Android.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            MainLoop.Instance.Post(_ =>
            {
                var results = Phone.RequestPermissions(permissions).Select(g => g ? Permission.Granted : Permission.Denied).ToArray();
                Phone.Print($"permissions result {requestCode}: " + string.Join(", ", permissions.Select((p, i) => p + "=" + results[i])));
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            }, null);
        }

        internal static void Finish(Activity activity)
        {
            _activities.Remove(activity);
            if (_activities.Count == 0)
                Finished = true;
        }

        internal static void FinishAll()
        {
            _activities.Clear();
            Finished = true;
        }
    }
}
