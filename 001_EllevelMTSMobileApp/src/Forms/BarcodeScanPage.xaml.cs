/*
 * Scanned barcodes are checked against a control list passed in by the caller. Each distinct code
 * is shown once, green if it is in that list and red if not, and matching control items are
 * flagged as read. The page works on the caller's own item objects, so the caller sees those flags
 * after the page closes.
 */
using Ellevel.MTS.MobileApp.Codes.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanPage : ContentPage
    {
        private ObservableCollection<ReadedBarcodesModel> readedBarcodes = new ObservableCollection<ReadedBarcodesModel>();

        private List<ReadedBarcodesModel> controlBarcodes = new List<ReadedBarcodesModel>();

        public BarcodeScanPage(ref List<ReadedBarcodesModel> _controlBarcodes)
        {
            InitializeComponent();
            controlBarcodes = _controlBarcodes;

            // Resets the flags left by any earlier scan session before scanning starts.
            foreach (var item in controlBarcodes)
                item.IsRead = false;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                ListBarcodes.ItemsSource = readedBarcodes;

            }
            catch (Exception)
            {
            }
        }


        private async void ButtonSkuEditCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        public void Handle_OnScanResult(Result result)
        {
            string color = "Red";

            // Changes to the collection bound to ListBarcodes are made on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Vibration.Vibrate();
                var duration = TimeSpan.FromMilliseconds(300);
                Vibration.Vibrate(duration);

                if (controlBarcodes.Where(x => x.Barcode == result.Text).Any())
                    color = "Green";
                else
                    color = "Red";

                // A repeated code adds no row, so its colour stays as set by the first scan.
                if (!readedBarcodes.Where(x => x.Barcode == result.Text).Any())
                    readedBarcodes.Add(new ReadedBarcodesModel { Barcode = result.Text, TextColor = color });

                // Only the first matching control item is flagged; any duplicate entries stay
                // unread.
                if (controlBarcodes.Where(x => x.Barcode == result.Text).Any())
                    controlBarcodes.Where(x => x.Barcode == result.Text).First().IsRead = true;

                ListBarcodes.ItemsSource = readedBarcodes;
            });


        }

    }
}
