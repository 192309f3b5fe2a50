/*
 * Checks the licence prompt and its refusal, the credential checks against the seeded drivers, the
 * branch on how many vehicles a driver has, plate selection and the side menu. Most tests first
 * call BehindLicence and then SignIn, which types both entries and taps the login button. Results
 * are read from the printed screen and from Settings, whose saved values show what sign-in and
 * sign-out leave behind.
 */
using System.Linq;
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Ellevel.MTS.Tests
{
    /// <summary>The licence refusal, sign-in, plate selection and the side menu.</summary>
    public class SignInTests
    {
        /// <summary>The licence refuses, then the try goes on behind it: the service address and
        /// the enabled button are what a granted licence would have left.</summary>
        static void BehindLicence(PhoneSession s)
        {
            s.Start();
            s.Run("answer firma");
            s.Run("ok");
            // Runs on the app's main thread because it changes a live page's button. The cast
            // expects the main page to be a NavigationPage with the login page on top, as the
            // refused licence leaves it.
            s.OnMain(() =>
            {
                RestApi.Url = PhoneSession.BackendUrl;
                ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName<Button>("ButtonLogin").IsEnabled = true;
            });
        }

        /// <summary>
        /// Returns the screen printed after the tap, so callers can assert on the page or alert it
        /// leads to.
        /// </summary>
        static string SignIn(PhoneSession s, string tckn, string password)
        {
            s.Run("type EntryUsername " + tckn);
            s.Run("type EntryPassword " + password);
            return s.Run("tap ButtonLogin");
        }

        [Fact]
        public void LicenceUserIsAskedAndTheRefusalKeepsSignInDisabled()
        {
            using var s = new PhoneSession();
            s.Start();
            // The first start opens the licence prompt; ok with no answer gives the not-entered
            // warning.
            Assert.Contains("\"Lisans Kullanıcısı girilmedi..\"", s.Run("ok"));
            s.Run("ok");
            // Tapping the logo opens the licence prompt again.
            Assert.Contains("\"Lisans Kullanıcısı giriniz :\"", s.Run("tap EllevelLogoLogin.png"));
            var screen = s.Run("answer firma");
            Assert.Contains("NavigationPage [2] > LoginPage", screen);
            // The licence server finds no licence for "firma", so sign-in stays disabled, but the
            // name is still saved in Settings.
            Assert.Contains("\"Servis bağlantısında hata oluştu. Lisans Hata , Lisans bulunamadı.\"", screen);
            Assert.Contains("button ButtonLogin: Giriş Yap [disabled]", s.Run("ok"));
            Assert.Equal("firma", Settings.LicenceUserName);
        }

        [Fact]
        public void SignInRefusesEmptyWrongAndUnknownCredentials()
        {
            using var s = new PhoneSession();
            BehindLicence(s);
            // Both fields are empty, so the tap is refused before any request.
            Assert.Contains("\"Kullanıcı adı ve şifreyi boş bırakamazsınız!\"", s.Run("tap ButtonLogin"));
            s.Run("ok");
            // A known ID number with a wrong password gives the wrong-credentials message.
            Assert.Contains("\"Kullanıcı adı veya şifre hatalı.\"", SignIn(s, "11111111111", "9999"));
            s.Run("ok");
            // An unknown ID number gives the identity message; the ID number is kept and only the
            // password entry is cleared.
            Assert.Contains("\"Kimliğiniz doğrulanamadı, kontrol edip tekrar deneyiniz\"", SignIn(s, "44444444444", "4444"));
            var screen = s.Run("ok");
            Assert.Contains("entry EntryUsername: \"44444444444\"", screen);
            Assert.Contains("entry EntryPassword: \"\"", screen);
            s.OnMain(() => RestApi.Url = PhoneSession.BackendUrl + "missing/");   // the token request gets no answer
            Assert.Contains("\"Doğrulama Başarısız\"", SignIn(s, "11111111111", "1111"));
            // The failed token request ends in an alert, not an unhandled exception.
            Assert.DoesNotContain("unhandled exception", s.Screen);
        }

        [Fact]
        public void DriverWithOneVehicleGetsItsMainPageAndResumesAfterRestart()
        {
            using var s = new PhoneSession();
            BehindLicence(s);
            // Driver 2 goes straight to the main page, and a restart on the same data folder
            // resumes there without the login page.
            Assert.Contains("> MainPage", SignIn(s, "22222222222", "2222"));
            var screen = s.Start();
            Assert.Contains("> MainPage", screen);
            Assert.DoesNotContain("LoginPage", screen);
        }

        /// <summary>
        /// Driver 1 goes to plate selection and driver 3, who has no active vehicle, gets a
        /// message. Driver 2 reaches the main page even with a password holding URL characters.
        /// </summary>
        [Theory]
        [InlineData("11111111111", "1111", "ChooseLicencePlatePage")]
        [InlineData("33333333333", "3333", "\"Sistemde tanımlı aktif aracınız bulunmamaktadır.\"")]
        [InlineData("22222222222", "2+2&2#", "> MainPage")]   // a password with URL characters
        public void SignInFollowsTheDriversVehicleCount(string tckn, string password, string expected)
        {
            using var s = new PhoneSession();
            // Set before sign-in, so the back end checks the new password.
            lock (s.Db) s.Db.Drivers.First(d => d.TCKN == tckn).Password = password;
            BehindLicence(s);
            Assert.Contains(expected, SignIn(s, tckn, password));
        }

        [Fact]
        public void PlateSelectionNeedsAPlateAndItsExitEndsTheSession()
        {
            using var s = new PhoneSession();
            BehindLicence(s);
            SignIn(s, "11111111111", "1111");
            // Continuing with no plate picked gives a warning.
            Assert.Contains("\"Lütfen plaka seçiniz!\"", s.Run("tap ButtonContinued"));
            s.Run("ok");
            s.Run("pick PickerChooseLicencePlate 1");
            Assert.Contains("> MainPage", s.Run("tap ButtonContinued"));
            // A restart after choosing a plate opens plate selection again; its exit goes to login
            // and clears the saved user.
            Assert.Contains("ChooseLicencePlatePage", s.Start());
            Assert.Contains("LoginPage", s.Run("tap ButtonExit"));
            Assert.Equal("", Settings.LoggedUserProperty);
        }
    
        [Fact]
        public void SideMenuShowsTheAccountReturnsToWorkOrdersAndSignsOut()
        {
            using var s = new PhoneSession();
            s.StartSignedIn(1, 1);
            s.Run("menu");
            // Row 1 opens the account page with the signed-in driver's name, ID number and
            // approval status.
            var screen = s.Run("select ListViewMenu 1");
            Assert.Contains("MyAccountPage", screen);
            Assert.Contains("label: Ahmet Yılmaz", screen);
            Assert.Contains("label: 11111111111", screen);
            Assert.Contains("label: Onaylandı", screen);
            s.Run("menu");
            // Row 1 chosen again from the account page brings back the main page; row 2 signs out
            // and clears both the saved user and the token.
            Assert.Contains("> MainPage", s.Run("select ListViewMenu 1"));
            s.Run("menu");
            Assert.Contains("LoginPage", s.Run("select ListViewMenu 2"));
            Assert.Equal("", Settings.LoggedUserProperty);
            Assert.Equal("", Settings.Token);
        }
    }
}
