using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyAccountPage : ContentPage
	{
		public MyAccountPage()
		{
			// Builds the XAML layout; name, ID and status bind to the signed-in driver.
			InitializeComponent();
			BindingContext = App.LoggedInUser;
		}
	}
}
