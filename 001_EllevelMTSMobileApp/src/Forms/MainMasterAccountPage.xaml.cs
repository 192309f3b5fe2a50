/*
 * Sets up a master-detail screen, with an account menu beside a navigable account page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterAccountPage : MasterDetailPage
    {
        public MainMasterAccountPage()
        {
            InitializeComponent();
            Master = new MenuPage(page: "AccountPage");
            // NavigationPage gives the detail its own push/pop page stack.
            Detail = new NavigationPage(new MyAccountPage());
        }
    }
}
