/*
 * Android service started by the repeating alarm from MainActivity. Each start command runs one
 * BackgroundTask pass off the main thread, and the service asks the system to restart it if it is
 * killed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Util;

namespace Ellevel.MTS.MobileApp.Android.Helpers
{
    [Service]
    public class PeriodicLocationService : global::Android.App.Service
    {
        /// <summary>
        /// Replaced on every start command, so each pass gets its own source.
        /// </summary>
        CancellationTokenSource _cts;

        public override global::Android.OS.IBinder OnBind(Intent intent)
        {
            // Binding is not supported; the service is only started.
            return null;
        }
        public override global::Android.App.StartCommandResult OnStartCommand(Intent intent, global::Android.App.StartCommandFlags flags, int startId)
        {
            new Java.Lang.Thread(() =>
            {
                _cts = new CancellationTokenSource();
                Task.Run(() =>
                {
                    try
                    {                        
                        BackgroundTask _nt = new BackgroundTask();
                        // Wait blocks this pool thread until ExecutePost completes.
                        _nt.ExecutePost(_cts.Token).Wait();
                    }
                    catch (System.OperationCanceledException)
                    {
                    return;
                    }
                }, _cts.Token);

            }).Start();

            return global::Android.App.StartCommandResult.Sticky;
        }
    }
}
