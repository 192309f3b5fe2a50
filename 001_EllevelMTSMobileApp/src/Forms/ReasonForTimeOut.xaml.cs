/*
 * Shows a popup where the user picks a time-out reason for one work order, then records it. The
 * constructor keeps the work order id and starts filling the picker from the time-out service. On
 * save, the page loads the work order and reads the device position. If a position comes back, it
 * logs a vehicle transaction for the chosen reason. It then sets the work order status to 3,
 * closes the popup and rebuilds the main page. Any failure is shown to the user, the form is
 * restored and an analytics event is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReasonForTimeOut
    {
        #region Private Members
        private GeoLocationService _geoLocationService;
        private long _workOrderId;
        private TimeOutsService _timeOutsService = new TimeOutsService();
        private VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        private WorkOrderService _workOrderService = new WorkOrderService();
        #endregion Private Members

        public ReasonForTimeOut(long workOrderId)
        {
            InitializeComponent();
            _workOrderId = workOrderId;
            _geoLocationService = new GeoLocationService();
            // LoadPage is async void, so the constructor returns before the picker has items.
            LoadPage();
        }

        #region Methods

        private async void LoadPage()
        {
            var timeOuts = await _timeOutsService.All();
            PickerTimeOut.ItemsSource = timeOuts.ToList<TimeOutModel>();
            // Each TimeOutModel is shown in the picker by its Description property.
            PickerTimeOut.ItemDisplayBinding = new Binding("Description");
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // A SelectedIndex of -1 means no reason is picked, so nothing is loaded or saved.
            if(PickerTimeOut.SelectedIndex==-1)
            {
                await DisplayAlert("Uyarı!", "Lütfen bir neden seçiniz.", "Tamam");
                PickerTimeOut.Focus();
                return;
            }
            try
            {
                // The form is hidden and the spinner shown while the awaited service calls run.
                // Both the success path and the catch block undo this.
                ActivityIndicatorAfterSave.IsVisible = true;
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                AbsoluteLayoutPopup.IsVisible = false;
                WorkOrderModel workOrderModel = await _workOrderService.GetWorkOrder(_workOrderId);
                var position = await _geoLocationService.GetLocationFromDevice();
                // With no position, no log entry is written, but the status update below still
                // runs.
                if (position != null)
                {
                    var model = new VehicleTransactionLogModel();
                    model.MovementType = Convert.ToDecimal(5);
                    model.Longitude = position.Longitude;
                    model.Latitude = position.Latitude;
                    model.Vehicle_Id = workOrderModel.Vehicle_Id;
                    model.User_Id = App.LoggedInUser.Id;
                    model.WorkOrder_Id = _workOrderId;
                    // The picked reason's Id is narrowed to int for StopDeliveryReasonId.
                    model.StopDeliveryReasonId =Convert.ToInt32((PickerTimeOut.SelectedItem as TimeOutModel).Id);
                    await _vehicleTransactionLogService.Create(model);
                }
                workOrderModel.Status = 3;
                await _workOrderService.Update(_workOrderId, workOrderModel);
                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = true;
                // The popup is popped first. Replacing MainPage then drops the old navigation
                // stack.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id, App.LoggedInUser.SelectedVehicle_Id);
            }
            catch (Exception ex)
            {
                // Any exception from the try block ends here, including failures from the work
                // order or log services.
                await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen konum bilginizi açıp tekrar deneyiniz!", "Tamam");
                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = true;
                // UserCode is sent empty, and CreatedAt uses the device's local time.
                var properties = new Dictionary<string, string>
                {
                    { "Page", "ReasonForTimeOut" },
                    { "Method", "ButtonSave_Clicked" },
                    { "UserCode", "" },
                    { "CreatedAt", DateTime.Now.ToString() },
                    { "Message", ex.Message }
                };
                Analytics.TrackEvent("ReasonForTimeOut", properties);
            }
        }

        private async void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel closes the popup without writing a log entry or changing the work order.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the popup stays open.
            return true;
        }

        #endregion Methods

        private async void OnCloseButtonTapped(object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Will called when popup background is clicked
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when its background is tapped.
            return false;
        }
    }
}
