/*
 * Restores the logged-in driver from an XML string in settings, then picks the start page from
 * what was saved: login, the master-detail page for a chosen vehicle, or licence-plate selection.
 * The static LoggedInUser and RestApi.Url are set here for other pages to use.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Forms;
using Ellevel.MTS.MobileApp.Styles;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp
{
    public partial class App : Application
    {
        public static string AppName { get { return "EllevelMobile"; } }

        /// <summary>
        /// A device counts as small only when both limits hold, in the units DeviceDisplay reports.
        /// </summary>
        const int smallWightResolution = 600;
        const int smallHeightResolution = 1000;

        public static DriverModel LoggedInUser;

        public App()
        {
            InitializeComponent();

            // An empty setting gives an empty DriverModel, so SetMainPage can read its fields.
            if (!string.IsNullOrEmpty(Settings.LoggedUserProperty))
                LoggedInUser = Serialization.Instance.DeserializeFromXmlString<DriverModel>(Settings.LoggedUserProperty);
            else
                LoggedInUser = new DriverModel();

            SetMainPage();
        }

        void SetMainPage()
        {
            // Branches are checked in order; a saved user without a token or API address falls
            // through to the last branch.
            if (string.IsNullOrEmpty(Settings.LoggedUserProperty))
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else if (!string.IsNullOrEmpty(Settings.Token) &&
                LoggedInUser.SelectedVehicle_Id > 0 &&
                !string.IsNullOrEmpty(LoggedInUser.ConnectedApi))
            {
                // The URL is set before the page is built, so the page's calls go to the API the
                // user connected to.
                RestApi.Url = LoggedInUser.ConnectedApi;
                MainPage = new MainMasterDetailPage(LoggedInUser.Id, LoggedInUser.SelectedVehicle_Id);
            }
            else if (!string.IsNullOrEmpty(Settings.Token) &&
                LoggedInUser.Id != 0 &&
                LoggedInUser.SelectedVehicle_Id == 0 &&
                !string.IsNullOrEmpty(LoggedInUser.ConnectedApi))
            {
                RestApi.Url = LoggedInUser.ConnectedApi;
                // Logged in, but no vehicle chosen yet.
                MainPage = new NavigationPage(new ChooseLicencePlatePage());
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        void LoadStyles()
        {
            // Exactly one of the two style sets is merged.
            if (IsASmallDevice())
                dictionary.MergedDictionaries.Add(SmallDevicesStyle.SharedInstance);
            else
                dictionary.MergedDictionaries.Add(GeneralDevicesStyle.SharedInstance);
        }

        public static bool IsASmallDevice()
        {
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            double width = displayInfo.Width;
            double height = displayInfo.Height;
            // For example, 540×960 is small, but 600×1200 is not, because the height exceeds 1000.
            return (width <= smallWightResolution) && (height <= smallHeightResolution);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
