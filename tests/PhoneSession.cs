using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Microsoft.AspNetCore.Builder;
using StubApi;
using Xamarin.Forms;

namespace Ellevel.MTS.Tests
{
    /// <summary>
    /// One try: the back end (also the licence server's address) on a fresh copy of its seed, and
    /// the phone with a data folder of its own. Forms state is static, so tries run one at a time.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public const string BackendUrl = "http://localhost:5005/";

        public readonly Db Db = Db.Load();
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        readonly WebApplication _backend;

        public AndroidHost.Phone Phone { get; private set; }
        public string Screen { get; private set; }

        public PhoneSession()
        {
            RestApi.Url = null;   // as in a new process: no service address until a licence or session gives one
            _backend = Backend.Start(BackendUrl.TrimEnd('/'), Db);
            Directory.CreateDirectory(DataDir);
        }

        /// <summary>Starts the app (again) on the same data folder.</summary>
        public string Start()
        {
            Phone?.Dispose();
            Phone = new AndroidHost.Phone();
            return Screen = Phone.Start(DataDir);
        }

        /// <summary>Starts the app on the session a sign-in of the driver with the vehicle leaves
        /// behind (a session is saved only behind the licence).</summary>
        public string StartSignedIn(long driverId, long vehicleId)
        {
            var driver = Db.Drivers.First(d => d.Id == driverId);
            StandIn.Phone.DataDir = DataDir;
            Settings.Token = Convert.ToBase64String(Encoding.UTF8.GetBytes(driver.TCKN + ":" + driver.Password));
            Settings.JwtToken = "test";
            Settings.LoggedUserProperty = Serialization.Instance.SerializeToString(new DriverModel
            {
                Id = driver.Id,
                TCKN = driver.TCKN,
                FirstName = driver.FirstName,
                LastName = driver.LastName,
                ApprovalStatus = driver.ApprovalStatus,
                SelectedVehicle_Id = vehicleId,
                ConnectedApi = BackendUrl
            });
            return Start();
        }

        public string Run(string command) => Screen = Phone.Run(command);

        /// <summary>The back end goes away: the app's requests find no service.</summary>
        public void StopBackend() => _backend.StopAsync().GetAwaiter().GetResult();

        /// <summary>Runs an action on the app's main thread, then prints the screen.</summary>
        public string OnMain(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
            return Run("");
        }

        /// <summary>Waits for work the app does off its main thread (the alarm's service).</summary>
        public bool WaitFor(Func<bool> done, int timeoutMs = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done() && DateTime.UtcNow < until)
                Thread.Sleep(50);
            return done();
        }

        public void Dispose()
        {
            Phone?.Dispose();
            _backend.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(DataDir, true);
        }
    }
}
