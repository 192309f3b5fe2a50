/*
 * Sets up the main master-detail screen for one user and vehicle, with the main-page menu.
 */
namespace Ellevel.MTS.MobileApp.Forms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterDetailPage : MasterDetailPage
    {
        public MainMasterDetailPage(long userId, long vehicleId)
        {
            InitializeComponent();
            Master = new MenuPage(page: "MainPage");
            // Both ids pass unchanged into MainPage.
            Detail = new NavigationPage(new MainPage(userId, vehicleId));
        }
    }
}
