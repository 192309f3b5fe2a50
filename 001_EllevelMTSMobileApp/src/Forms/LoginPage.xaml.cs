/*
 * Signs a driver in after a license check. On each appearance the page makes sure a license user
 * name is stored and asks the license service for the API address, and the login button is enabled
 * only when one comes back. A login click then runs three checks in a row: a basic token, a JWT,
 * and a driver lookup by TCKN, password and device id. Each failed check stops the sequence. A
 * passing driver's vehicle count decides whether they get an alert, the plate-choice page or the
 * main page.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Shared by every OnAppearing call on this page instance to turn the license user name
        /// into the API address.
        /// </summary>
        private LicenseService _licenseService = new LicenseService();

        public LoginPage()
        {
            InitializeComponent();

            // A fresh page starts with the button enabled only when an earlier lookup has already
            // filled RestApi.Url. OnAppearing sets the button state again after its own lookup.
            if (!string.IsNullOrEmpty(RestApi.Url))
            {
                ButtonLogin.IsEnabled = true;
            }
            else
            {
                ButtonLogin.IsEnabled = false;
            }
        }

        protected override async void OnAppearing()
        {
            LabelVersion.Text = $"Version: {DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber()}";

            // The prompt appears only when no license user name is stored. Cancelling or entering
            // nothing shows a warning and returns before any lookup, so the button keeps the state
            // the constructor gave it.
            if (string.IsNullOrEmpty(Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName))
            {
                var text = await DisplayPromptAsync("Lisans Kullanıcısı", "Lisans Kullanıcısı giriniz :", "Tamam", "Vazgeç", null, -1, Keyboard.Text, "");
                if (string.IsNullOrEmpty(text))
                {
                    await DisplayAlert("UYARI", "Lisans Kullanıcısı girilmedi..", "Tamam");
                    return;
                }
                Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName = text;
            }


            // The warning needs both conditions. By short-circuit, the 2000 ms reachability probe
            // of the license host runs only when the device already reports no connection.
            if (!CrossConnectivity.Current.IsConnected && !CrossConnectivity.Current.IsReachable(RestApi.License.LicenseUrl, 2000).Result)
            {
                await Application.Current.MainPage.DisplayAlert("Uyarı!", "İnternet bağlantınızı kontrol ediniz.", "Tamam");
                ButtonLogin.IsEnabled = false;
            }
            else
            {
                try
                {
                    // The stored name is sent upper-cased, for example "abc" becomes "ABC". The
                    // answer overwrites RestApi.Url even when it is empty, and an empty or null
                    // answer means no active license.
                    RestApi.Url = await _licenseService.ApiConnectionAsync("EllevelWM_MTS_MOBILE", Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName.ToUpper());
                    if (string.IsNullOrEmpty(RestApi.Url))
                    {
                        await Application.Current.MainPage.DisplayAlert("Uyarı!", " Aktif lisansınız bulunmamaktadır.", "Tamam");
                        ButtonLogin.IsEnabled = false;
                        return;
                    }
                    else
                    {
                        ButtonLogin.IsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Uyarı!", "Servis bağlantısında hata oluştu. " + ex.Message, "Tamam");
                    ButtonLogin.IsEnabled = false;
                    // The analytics event records the page, the method, the local time and the
                    // exception message. UserCode is left empty because no user has signed in yet.
                    var events = new Dictionary<string, string>
                    {
                        { "Page", "LoginPage" },
                        { "Method", "OnAppearing" },
                        { "UserCode", ""},
                        { "CreatedAt", System.DateTime.Now.ToString() },
                        { "Message", ex.Message }
                    };
                    Analytics.TrackEvent("LoginPage", events);
                    return;
                }
                // Reached only after a successful lookup, because every other path returns or
                // takes the warning branch first.
                base.OnAppearing();
            }
        }

        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            var context = Android.App.Application.Context;
            // The Android secure id travels with the credentials so the driver lookup can match
            // the device as well.
            string DeviceId = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            var user = new DriverModel
            {
                TCKN = EntryUsername.Text,
                Password = EntryPassword.Text,
                DeviceId = DeviceId
            };

            if (string.IsNullOrEmpty(user.Password) || string.IsNullOrEmpty(user.TCKN))
            {
                await DisplayAlert("Uyarı", "Kullanıcı adı ve şifreyi boş bırakamazsınız!", "Tamam");
                return;
            }

            // The basic-auth token must carry a non-empty Access_Token. It is saved to
            // Settings.Token before the JWT request is made.
            var tokenBasic = GetTokenBasicAuth(user.TCKN, user.Password);
            if (tokenBasic is null || string.IsNullOrEmpty(tokenBasic.Access_Token))
            {
                await DisplayAlert("Uyarı", "Doğrulama Başarısız", "Kapat");
                return;
            }
            Settings.Token = tokenBasic.Access_Token;

            JwtTokenModel jwt = await GetToken(user.TCKN, user.Password);
            // No answer at all stops sign-in as a failed check does.
            if (jwt is null || !string.IsNullOrEmpty(jwt.error))
            {
                await DisplayAlert("Uyarı", jwt?.error_description ?? "Doğrulama Başarısız", "Kapat");
                return;
            }
            // The JWT is stored only once its response has no error field.
            Settings.JwtToken = jwt.access_token;

            DriverModel userModel = await AreCredentialsCorrect(user);
            // A result counts as valid only when the returned model is non-null and has a TCKN,
            // and any other result ends in the identity error.
            if (userModel != null && userModel.TCKN != null)
            {
                var cs = new VehiclesService();
                userModel.ConnectedApi = RestApi.Url;
                // The global user is replaced only when none is set or its Id differs. With the
                // same Id the earlier object stays, and the vehicle query below reads
                // App.LoggedInUser.Id either way.
                if (App.LoggedInUser != null)
                {
                    if (userModel.Id != App.LoggedInUser.Id)
                    {
                        App.LoggedInUser = userModel;
                    }
                }
                else
                {
                    App.LoggedInUser = userModel;
                }

                IList<VehicleModel> LoggedInUserItems = await cs.GetVehiclesByUserId(App.LoggedInUser.Id);
                // A count of 0 stops with an alert. More than one saves the user without a
                // selected vehicle and opens the plate-choice page. Exactly one stores that
                // vehicle's Id and opens the main page with both Ids.
                if (LoggedInUserItems.Count == 0)
                {
                    await DisplayAlert("Uyarı", $"Sistemde tanımlı aktif aracınız bulunmamaktadır.", "Kapat");
                    return;
                }
                else if (LoggedInUserItems.Count > 1)
                {
                    Settings.LoggedUserProperty = Codes.Helpers.Serialization.Instance.SerializeToString(userModel);
                    Application.Current.MainPage = new ChooseLicencePlatePage();
                }
                else
                {
                    userModel.SelectedVehicle_Id = LoggedInUserItems.FirstOrDefault().Id;
                    Settings.LoggedUserProperty = Codes.Helpers.Serialization.Instance.SerializeToString(userModel);
                    Application.Current.MainPage = new MainMasterDetailPage(userModel.Id, LoggedInUserItems.FirstOrDefault().Id);
                }
            }
            else
            {
                await DisplayAlert("Hata", "Kimliğiniz doğrulanamadı, kontrol edip tekrar deneyiniz", "Kapat");
                // Only the password is cleared, so the TCKN stays for another try.
                EntryPassword.Text = string.Empty;
            }
        }

        private async void OnLabelSignUpTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each call creates a new AuthService and passes its result through unchanged.
        /// </summary>
        private async System.Threading.Tasks.Task<JwtTokenModel> GetToken(string username, string password)
        {
            AuthService c = new AuthService();
            var response = await c.GetToken(username, password);
            return response;
        }
        /// <summary>
        /// This call is synchronous, unlike the two other checks. The token service is created anew
        /// each time.
        /// </summary>
        private TokenModel GetTokenBasicAuth(string tckn, string password)
        {
            TokenService cs = new TokenService();
            var response = cs.GetToken(tckn, password);
            return response;
        }

        /// <summary>
        /// The driver lookup uses a new DriversService built with false, and its result, which may
        /// be null, is returned as is.
        /// </summary>
        private async System.Threading.Tasks.Task<DriverModel> AreCredentialsCorrect(DriverModel user)
        {
            var cs = new DriversService(false);
            var response = await cs.Find(user.TCKN, user.Password, user.DeviceId);
            return response;
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the user cannot leave the login page
        /// that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            string text = "";
            // The prompt is prefilled with the current name. Cancelling returns null, and an empty
            // answer is stored as empty.
            text =  await DisplayPromptAsync("Lisans Kullanıcısı", "Lisans Kullanıcısı giriniz :", "Tamam", "Vazgeç", null, -1, Keyboard.Text, Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName);
            // A cancel while no name is stored warns and stops. A cancel while a name exists keeps
            // that name and still reloads the page.
            if (string.IsNullOrEmpty(Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName) && text is null)
            {
                await DisplayAlert("UYARI", "Lisans Kullanıcısı girilmedi..", "Tamam");
                return;
            }
            else if(!(text is null))
            {
                Ellevel.MTS.MobileApp.Codes.Helpers.Settings.LicenceUserName = text;
            }

            // Pushing a fresh page re-runs the constructor and OnAppearing, which redoes the
            // license lookup with the new name.
            await Navigation.PushAsync(new LoginPage());
        }
    }
}
