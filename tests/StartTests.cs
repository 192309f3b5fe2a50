/*
 * Starts the app through a fresh PhoneSession per test, so the data folder and back-end database
 * begin from seed. It then checks the first screen of a clean start, the page a saved session
 * resumes, the permission requests, the back-button confirmation, a push notification and the
 * alarm's vehicle log.
 */
using System.Linq;
using Xunit;

namespace Ellevel.MTS.Tests
{
    /// <summary>The app's start on the phone: first screen, permissions, back, push and alarm.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsLoginAndAsksForTheLicenceUser()
        {
            using var s = new PhoneSession();
            var screen = s.Start();
            Assert.Contains("LoginPage", screen);
            Assert.Contains("button ButtonLogin: Giriş Yap [disabled]", screen);
            Assert.Contains("label LabelVersion: Version: 1.0", screen);
            Assert.Contains("\"Lisans Kullanıcısı giriniz :\"", screen);
        }

        [Theory]
        [InlineData(1, "> MainPage")]
        [InlineData(0, "ChooseLicencePlatePage")]
        public void SavedSessionOpensMainPageOrPlateSelection(long vehicleId, string page)
        {
            using var s = new PhoneSession();
            var screen = s.StartSignedIn(1, vehicleId);
            Assert.Contains(page, screen);
            Assert.DoesNotContain("LoginPage", screen);
        }

        [Fact]
        public void PermissionsAreAskedUntilGranted()
        {
            using var s = new PhoneSession();
            var first = s.Start();
            // The first start gets location (result 0) and camera (result 2) granted; a second
            // start on the same data folder asks nothing.
            Assert.Contains("permissions result 0: android.permission.ACCESS_COARSE_LOCATION=Granted, android.permission.ACCESS_FINE_LOCATION=Granted", first);
            Assert.Contains("permissions result 2: android.permission.CAMERA=Granted", first);
            Assert.DoesNotContain("permissions asked", s.Start());
        }

        [Fact]
        public void BackOnMainPageAsksBeforeClosing()
        {
            using var s = new PhoneSession();
            s.StartSignedIn(1, 1);
            // Back asks before closing: "Hayır" keeps the main page open, and "Evet" finishes the
            // app.
            Assert.Contains("\"Çıkmak istediğinizden emin misiniz?\"", s.Run("back"));
            Assert.Contains("> MainPage", s.Run("choose Hayır"));
            Assert.False(s.Phone.Finished);
            s.Run("back");
            Assert.Contains("(app closed)", s.Run("choose Evet"));
            Assert.True(s.Phone.Finished);
        }

        [Fact]
        public void PushMessageShowsNotification()
        {
            using var s = new PhoneSession();
            s.Start();
            Assert.Contains("notification: Başlık | Metin", s.Run("push Başlık|Metin"));
        }

        [Fact]
        public void AlarmLogsThePositionOfTheSignedInVehicle()
        {
            using var s = new PhoneSession();
            s.StartSignedIn(1, 1);
            int before = s.Db.VehicleLogs.Count;
            s.Run("gps 41.01 29.02");
            s.Run("alarm");
            // The alarm's work runs off the main thread, so WaitFor polls the table under the lock
            // until a new row appears. That row must carry movement type 4, the given latitude and
            // vehicle 1.
            Assert.True(s.WaitFor(() => { lock (s.Db) return s.Db.VehicleLogs.Count > before; }));
            var log = s.Db.VehicleLogs.Last();
            Assert.Equal(4, log.MovementType);
            Assert.Equal(41.01m, log.Latitude);
            Assert.Equal(1, log.Vehicle_Id);
        }
    }
}
