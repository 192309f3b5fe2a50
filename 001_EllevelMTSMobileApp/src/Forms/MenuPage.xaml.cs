/*
 * Builds a side menu whose entries depend on the page that hosts it, and acts on a tapped entry by
 * closing the drawer, swapping the app's main page, or logging out. The constructor fills the list
 * once; the selection handler expects the menu to sit inside a MasterDetailPage and branches on
 * each entry's Id.
 */
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        string _page;
        public MenuPage(string page)
        {
            InitializeComponent();
            _page = page;
            this.BindingContext = new MenuModel();
            // Any value other than "AccountPage" gets the second list, so the account page offers
            // work orders (Id 2) and other hosts offer the account entry (Id 3); a null page
            // throws here.
            if (page.Equals("AccountPage"))
            {
                ListViewMenu.ItemsSource = new List<MenuModel>
                {
                    new MenuModel {Id = 1,Name="Menü",Icon="fa-chevron-right",BoxViewVisibility=false},
                    new MenuModel {Id = 2, Name="İş Emirleri",Icon="fa-home",BoxViewVisibility=true},
                    new MenuModel {Id = 4, Name="Çıkış",Icon="fa-sign-out",BoxViewVisibility=false}
                };
            }
            else
            {
                ListViewMenu.ItemsSource = new List<MenuModel>
                {
                    new MenuModel {Id = 1,Name="Menü",Icon="fa-chevron-right",BoxViewVisibility=false},
                    new MenuModel {Id = 3, Name="Hesabım",Icon="fa-user",BoxViewVisibility=false},
                    new MenuModel {Id = 4, Name="Çıkış",Icon="fa-sign-out",BoxViewVisibility=false}
                };
            }
            LabelVersion.Text = "Version: " + DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
        }

        public void ListViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuModel;
            if (item != null)
            {
                // Parent must be a MasterDetailPage or this cast throws.
                var masterdetailpage = (MasterDetailPage)this.Parent;
                if (item.Id == 1)
                {
                    masterdetailpage.IsPresented = false;
                }
                // This chain is separate from the check above, so Id 1 only hides the menu.
                if (item.Id == 2)
                {
                    Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id, App.LoggedInUser.SelectedVehicle_Id);
                }
                else if (item.Id == 3)
                {
                    Application.Current.MainPage = new MainMasterAccountPage();
                }
                else if (item.Id == 4)
                {
                    // Clearing the stored user and token before showing the login page ends the
                    // session.
                    Settings.LoggedUserProperty = string.Empty;
                    Settings.Token = string.Empty;
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                // Resetting the selection lets the same entry fire on the next tap; this raises
                // the handler again with a null item, which the check above ignores.
                ListViewMenu.SelectedItem = null;
            }
        }
    }
}
