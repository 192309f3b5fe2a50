/*
 * Lets the logged-in user pick one of their vehicles by licence plate before entering the main
 * app, or log out. The picker fills asynchronously from VehiclesService after construction.
 * Continuing stores the chosen vehicle id on App.LoggedInUser and replaces the main page, while
 * exiting clears saved settings and returns to login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseLicencePlatePage : ContentPage
    {
        private VehiclesService vehicleService = new VehiclesService();

        public ChooseLicencePlatePage()
        {
            InitializeComponent();
            // LoadPage is async void, so the constructor returns before vehicles arrive and the
            // picker stays empty until then.
            LoadPage();
        }

        private async void LoadPage()
        {
            IList<VehicleModel> vehicles = await vehicleService.GetVehiclesByUserId(App.LoggedInUser.Id);
            // A null result leaves the picker empty, so Continue keeps showing the alert.
            if (vehicles != null)
            {
                PickerChooseLicencePlate.BackgroundColor = Color.LightGray;
                PickerChooseLicencePlate.ItemsSource = vehicles.ToList();
                // Shows each vehicle's LicencePlate while SelectedItem stays the whole
                // VehicleModel, which the cast below relies on.
                PickerChooseLicencePlate.ItemDisplayBinding = new Binding("LicencePlate");
            }
        }

        private async void ButtonContinued_Clicked(object sender, EventArgs e)
        {
            if (PickerChooseLicencePlate.SelectedItem == null)
            {
                await DisplayAlert("Uyarı", "Lütfen plaka seçiniz!", "Tamam");
            }
            else
            {
                App.LoggedInUser.SelectedVehicle_Id = (PickerChooseLicencePlate.SelectedItem as VehicleModel).Id;
                Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id, App.LoggedInUser.SelectedVehicle_Id);
            }
        }

        private void ButtonExit_Clicked(object sender, EventArgs e)
        {
            Settings.LoggedUserProperty = string.Empty;
            Settings.Token = string.Empty;
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
