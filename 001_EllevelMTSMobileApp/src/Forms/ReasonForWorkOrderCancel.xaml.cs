/*
 * Shows a popup where the user picks a reason for cancelling one work order, then marks that order
 * cancelled. The constructor stores the order id and fills the picker from the cancel-reason
 * service. On save, the page fetches the order and reads the device position. When a position is
 * available, it writes a vehicle transaction log carrying the chosen reason. It then sets the
 * order's status to cancel, updates it, closes the popup and rebuilds the main page.
 */
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReasonForWorkOrderCancel : Rg.Plugins.Popup.Pages.PopupPage
    {
        readonly WorkOrderService _workOrderService = new WorkOrderService();
        readonly WorkOrderCancelReasonsService _workOrderCancelReasonsService = new WorkOrderCancelReasonsService();
        readonly VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        /// <summary>
        /// Created in the constructor rather than at declaration, but used the same way as the
        /// other services.
        /// </summary>
        readonly GeoLocationService _geoLocationService;

        readonly long _workOrderId;

        public ReasonForWorkOrderCancel(long workOrderId)
        {
            InitializeComponent();

            _workOrderId = workOrderId;
            _geoLocationService = new GeoLocationService();
            // LoadPage is async void and is not awaited, so the constructor returns first and the
            // picker stays empty until the reason list arrives.
            LoadPage();
        }

        async void LoadPage()
        {
            var workOrderCancelReasons = await _workOrderCancelReasonsService.All();
            PickerCancelReason.ItemsSource = workOrderCancelReasons.ToList();
            // The picker shows each item's Description, while SelectedItem is still the whole
            // reason model that the save step reads.
            PickerCancelReason.ItemDisplayBinding = new Binding("Description");
        }
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // An index of -1 means no reason is chosen; returning here keeps the cast of
            // SelectedItem further down from running on an empty selection.
            if (PickerCancelReason.SelectedIndex == -1)
            {
                await DisplayAlert("Uyarı!", "Lütfen bir neden seçiniz.", "Tamam");
                PickerCancelReason.Focus();
                return;
            }
            try
            {
                // Hides the form and shows the busy indicator while the awaits run; both the
                // success and catch paths restore this state.
                ActivityIndicatorAfterSave.IsVisible = true;
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                AbsoluteLayoutPopup.IsVisible = false;

                var workOrder = await _workOrderService.GetWorkOrder(_workOrderId);

                DevicePosition p = await _geoLocationService.GetLocationFromDevice();

                // With no position, no transaction log is written, but the status change below
                // still runs.
                if (p != null)
                {
                    var vehicleTransactionLogModel = new VehicleTransactionLogModel();

                    vehicleTransactionLogModel.MovementType = Convert.ToDecimal(MovementTypeEnum.IsemriIptal);
                    vehicleTransactionLogModel.Longitude = p.Longitude;
                    vehicleTransactionLogModel.Latitude = p.Latitude;
                    vehicleTransactionLogModel.Vehicle_Id = workOrder.Vehicle_Id;
                    vehicleTransactionLogModel.User_Id = App.LoggedInUser.Id;
                    vehicleTransactionLogModel.WorkOrder_Id = _workOrderId;
                    vehicleTransactionLogModel.StopDeliveryReasonId = Convert.ToInt32((PickerCancelReason.SelectedItem as WorkOrderCancelReasonModel).Id);

                    await _vehicleTransactionLogService.Create(vehicleTransactionLogModel);
                }

                // The status is set on the order object fetched above, so its other fields are
                // sent back unchanged in the update.
                workOrder.Status = Convert.ToDecimal(WorkOrderStatusEnum.Cancel);
                await _workOrderService.Update(_workOrderId, workOrder);

                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = true;

                // The popup is closed before MainPage is replaced with a new master-detail page
                // built from the logged-in user's id and selected vehicle.
                await PopupNavigation.Instance.PopAsync(true);
                Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id, App.LoggedInUser.SelectedVehicle_Id);
            }
            catch (Exception ex)
            {
                // Any exception from the fetch, location, log or update lands here; the user can
                // press save again after the form is restored.
                await DisplayAlert("Uyarı!", "Hata oluştu. Lütfen tekrar deneyiniz!", "Tamam");

                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = true;

                // Records the page, method, local timestamp and exception message as an App Center
                // analytics event.
                var data = new Dictionary<string, string> {
                    { "Page", "ReasonForWorkOrderCancel" },
                    { "Method","ButtonSave_Clicked" },
                    { "UserCode", "" },
                    { "CreatedAt",  System.DateTime.Now.ToString() },
                    { "Message", ex.Message }
                };

                Analytics.TrackEvent("ReasonForWorkOrderCancel", data);
            }

        }
        async void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the popup can only be left through
        /// the cancel or close controls.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Returning false keeps a tap outside the popup from closing it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
