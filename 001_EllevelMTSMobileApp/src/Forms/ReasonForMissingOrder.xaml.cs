/*
 * Lets the user pick a reason why a task line was not fully handled, and saves that reason on the
 * line. The constructor stores the line's identifiers and starts loading the picker options. The
 * options come from the missing-orders service for deliveries or the missing-collection service
 * for collections. On save, the page reloads the task with its details and logs the device
 * position as a vehicle transaction when one is available. It then writes the reason, timestamp
 * and quantity onto the matching detail line and updates the whole task. Success opens
 * SkuDetailPage; any exception raises an alert and is sent to App Center Analytics.
 */
using Ellevel.MTS.MobileApp.Codes.Enums;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReasonForMissingOrder : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read later by ButtonSave_Clicked.
        /// </summary>
        long _workOrderId;
        long _taskId;
        string _skuId;
        long _lineId;
        decimal _realQuantity;
        byte? _operationType;
        string _pickerTitle;
        IList<MissingOrderModel> _missingOrders;
        MissingOrdersService _missingOrdersServices = new MissingOrdersService();
        MissingCollectionDetailService _missingCollectionDetailService = new MissingCollectionDetailService();
        WorkOrderService _workOrderService = new WorkOrderService();
        VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        TasksService _service = new TasksService();

        GeoLocationService _geoLocationService;
        public ReasonForMissingOrder(long workOrderId, long taskId, long lineId , string skuId , decimal realQuantity, byte? operationType,string pickerTitle)
        {
            InitializeComponent();
            _workOrderId = workOrderId;
            _realQuantity = realQuantity;
            _taskId = taskId;
            _skuId = skuId;
            _lineId = lineId;
            _operationType = operationType;
            _pickerTitle = pickerTitle;
            _geoLocationService = new GeoLocationService();
            // LoadPage is async void, so the constructor returns before the picker items arrive.
            LoadPage(_workOrderId,_taskId,_lineId,_skuId, _operationType, _pickerTitle);
        }

        /// <summary>
        /// The parameters shadow the fields of the same names, so this method reads the values
        /// passed in.
        /// </summary>
        async void LoadPage(long _workOrderId, long _taskId, long _lineId ,string _skuId, byte? _operationType, string _pickerTitle)
        {
            // Only Delivery and Collection assign _missingOrders, and both set the same picker
            // title.
            if (_operationType == (byte)OperationType.Delivery)
            {
                _missingOrders = await _missingOrdersServices.All();
                PickerNonDeliveredOrder.Title = $"{_pickerTitle} seçiniz";
            } else if (_operationType == (byte)OperationType.Collection)
            {
                _missingOrders = await _missingCollectionDetailService.All();
                PickerNonDeliveredOrder.Title = $"{_pickerTitle} seçiniz";
            }



            PickerNonDeliveredOrder.ItemsSource = _missingOrders.ToList();
            // Each picker row shows the Description property of its MissingOrderModel.
            PickerNonDeliveredOrder.ItemDisplayBinding = new Binding("Description");


        }

        /// <summary>
        /// Every step runs inside one try block, so a failure anywhere ends in the generic alert
        /// and the analytics event.
        /// </summary>
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            bool result = false;
            try
            {


            TaskModel _taskModel = await _service.GetTaskWithDetails(_taskId);
            DevicePosition _devicePosition = await _geoLocationService.GetLocationFromDevice();

            // The location log is written only when a position is obtained; the save continues
            // either way.
            if (_devicePosition != null)
            {
                VehicleTransactionLogModel vehicleTransactionLogModel = new VehicleTransactionLogModel();
                vehicleTransactionLogModel.MovementType = Convert.ToDecimal(decimal.One);
                vehicleTransactionLogModel.Longitude = _devicePosition.Longitude;
                vehicleTransactionLogModel.Latitude = _devicePosition.Latitude;
                vehicleTransactionLogModel.Vehicle_Id = App.LoggedInUser.SelectedVehicle_Id;
                vehicleTransactionLogModel.User_Id = App.LoggedInUser.Id;

                vehicleTransactionLogModel.WorkOrder_Id = _workOrderId;
                vehicleTransactionLogModel.Task_Id = _taskModel.Id;
                await _vehicleTransactionLogService.Create(vehicleTransactionLogModel);

            }

            // The detail line is matched by _lineId; if no line matches, result stays false and
            // the error alert is shown.
            var _taskDetailModel = _taskModel.TaskDetails.Where(x => x.Id == _lineId).FirstOrDefault();
            if (_taskDetailModel != null)
            {
                // If no picker item is selected, the cast yields null, and reading Id throws into
                // the catch block.
                _taskDetailModel.MissingDetail_ReasonId = (PickerNonDeliveredOrder.SelectedItem as MissingOrderModel).Id;
                _taskDetailModel.UpdatedAt = DateTime.Now;
                _taskDetailModel.Teslim_miktar = _realQuantity;

                // The whole task model is sent, carrying the edited detail line inside
                // TaskDetails.
                result = await _service.Update(_workOrderId, _taskId, _taskModel);
                    
            }
           
            if (result)
            {
                // Hiding the button stops a second save while the alert and navigation run.
                SaveButton.IsVisible = false;
                await DisplayAlert("","Değişiklikler kaydedilmiştir.","Tamam");

                await Navigation.PushAsync(new SkuDetailPage(_workOrderId, _taskId));
            }
            else
            {
                await DisplayAlert("","Bir hata oluştu! Tekrar deneyiniz.","Tamam");
            }
                
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Uyarı!", "Hata oluştu. Lütfen tekrar deneyiniz!", "Tamam");
                // UserCode is sent empty, and CreatedAt holds the device's local time as a string.
                Dictionary<string, string> properties = new Dictionary<string, string> {
					{ "Page","ReasonForMissingOrder"},
					{ "Method","ButtonSave_Clicked"},
					{ "UserCode",""},
					{ "CreatedAt",DateTime.Now.ToString()},
					{ "Message", Ex.Message}
				};
                Analytics.TrackEvent("ReasonForMissingOrder", properties);
            }
        }
    }
}
