/*
 * Shows delivery details for a group of tasks from one work order and, on confirmation, marks each
 * task delivered with the consignee, time and device location. The constructor stores the task ids
 * and starts LoadPage without awaiting it. LoadPage fills the late-reason picker and binds the
 * page to the first task's details. ButtonComplete_Clicked reloads the tasks, updates their detail
 * lines and the tasks themselves, and logs a vehicle movement per task when a location is
 * available. It then opens the work order detail page, or shows an error and reports it to App
 * Center Crashes.
 */
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryInformationSecondPage : ContentPage
    {
        TasksService _taskService = new TasksService();
        WorkOrderService _workOrderServices = new WorkOrderService();
        VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        LateDeliveryReasonsService _lateDeliveryReasonsServices = new LateDeliveryReasonsService();
        /// <summary>
        /// Details of the first task only; they serve as the page's binding context and give the
        /// work order id used for navigation after completion.
        /// </summary>
        TaskModel _taskModel;
        WorkOrderModel _workOrderModel;
        long _workOrderId;
        List<long> _taskIds;
        /// <summary>
        /// The caller's task list, kept so ButtonComplete_Clicked can read each task's
        /// IsBarcodeRead flag after reloading the tasks from the service.
        /// </summary>
        List<TaskModel> selectedTasks = new List<TaskModel>();
        GeoLocationService _geoLocationService;

        public DeliveryInformationSecondPage(List<TaskModel> tasks, long workOrderId)
        {
            InitializeComponent();
            _taskIds = tasks.Select(rt => rt.Id).ToList();
            _workOrderId = workOrderId;
            _geoLocationService = new GeoLocationService();
            // LoadPage is async void and not awaited, so it runs only until its first await and
            // the constructor continues; the fields it reads are already set above.
            LoadPage(tasks, workOrderId);
            selectedTasks = tasks;
        }

        private async void LoadPage(List<TaskModel> tasks, long workOrderId)
        {
            var lateDeliveryReasons = await _lateDeliveryReasonsServices.All();
            PickerLateDeliveryReason.ItemsSource = lateDeliveryReasons.ToList();
            PickerLateDeliveryReason.ItemDisplayBinding = new Binding("Description");

            // Requires at least one task: an empty list makes ElementAt(0) throw inside LoadPage.
            _taskModel = await _taskService.GetTaskWithDetails(_taskIds.ElementAt(0));
            ListViewTasks.ItemsSource = tasks;
            _taskModel.RelatedTasksCount = tasks.Count;
            LabelDate.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");

            // Only OperationType 0 or 1 sets a button label; any other value leaves the model's
            // label as loaded.
            if (_taskModel.OperationType == 0)
                _taskModel.Label_ButtonTaskDelivery = "Teslimi Tamamla";
            else if (_taskModel.OperationType == 1)
                _taskModel.Label_ButtonTaskDelivery = "Toplamayı Tamamla";

            // Assigned last so the bindings see the count and label set above.
            BindingContext = _taskModel;
        }

        private async void ButtonComplete_Clicked(object sender, EventArgs e)
        {
            // Checked before the spinner is shown or any service is called, so a missing consignee
            // changes nothing.
            if (string.IsNullOrEmpty(EntryConsignee.Text))
            {
                await DisplayAlert("Uyarı!", "Lütfen teslim alan kişiyi belirtiniz.", "Tamam");
                return;
            }

            try
            {
                ActivityIndicatorCompleteTask.IsVisible = true;
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                StackLayoutDeliveryInformation.IsVisible = false;

                // The position may be null; coordinates and movement logs below are then skipped,
                // but delivery still completes.
                var position = await _geoLocationService.GetLocationFromDevice();
                // Reads the system parameter with code "004", or 0 when it is absent; for example
                // a value of 1 makes every detail line take its ordered quantity below.
                int prm_SecerekUrunTeslim = Settings.SystemParameters.Where(x => x.parametre_kod == "004")?.FirstOrDefault()?.parametre_deger ?? 0;

                var tasks = await _taskService.All(_taskIds);
                await _workOrderServices.Find(tasks[0].WorkOrder_Id);

                // Tasks are saved one after another; an exception partway leaves earlier tasks
                // already updated and jumps to the catch block.
                foreach (var task in tasks)
                {
                    // The same picker choice applies to every task, and 0 is stored when nothing
                    // is picked.
                    if (PickerLateDeliveryReason.SelectedItem != null)
                        task.LateDeliveryReason_Id = (PickerLateDeliveryReason.SelectedItem as LateDeliveryReasonModel).Id;
                    else
                        task.LateDeliveryReason_Id = 0;

                    // Each task's own detail lines are marked delivered.
                    if (task.TaskDetails.Count > 0)
                    {
                        foreach (var item in task.TaskDetails)
                        {
                            item.Status = Convert.ToInt32(Convert.ToDecimal(1));
                            item.UpdatedAt = DateTime.Now;
                            item.UpdatedBy = App.LoggedInUser.Id;

                            if (prm_SecerekUrunTeslim == 1)
                                item.Teslim_miktar = item.Sip_miktar;

                            // Either condition copies Sip_miktar into Teslim_miktar, so a line
                            // keeps its own delivered quantity only when the parameter is not 1
                            // and it has a MissingDetail_ReasonId.
                            if (item.MissingDetail_ReasonId == 0)
                                item.Teslim_miktar = item.Sip_miktar;
                        }
                    }

                    // Matched by Id against the caller's list; the flag is only ever set to true
                    // here, never cleared.
                    var selectedTask = selectedTasks.Where(x => x.Id == task.Id).FirstOrDefault();
                    if (selectedTask.IsBarcodeRead)
                        task.IsBarcodeRead = true;

                    task.Consignee = EntryConsignee.Text;
                    task.ActualDeliveryDate = DateTime.Now;

                    if (position != null)
                    {
                        task.DeliveryPointLatitude = position.Latitude;
                        task.DeliveryPointLongitude = position.Longitude;
                    }
                    task.Status = 2;
                    // The task is saved before its movement log, so a failure while logging still
                    // leaves this task marked delivered.
                    await _taskService.Update(task.WorkOrder_Id, task.Id, task);

                    if (position != null)
                    {
                        VehicleTransactionLogModel vehicleTransactionLogModel = new VehicleTransactionLogModel();
                        vehicleTransactionLogModel.MovementType = Convert.ToDecimal(Convert.ToDecimal(1));

                        vehicleTransactionLogModel.Longitude = position.Longitude;
                        vehicleTransactionLogModel.Latitude = position.Latitude;
                        vehicleTransactionLogModel.Vehicle_Id = App.LoggedInUser.SelectedVehicle_Id;
                        vehicleTransactionLogModel.User_Id = App.LoggedInUser.Id;
                        // Taken from the constructor argument rather than from the task.
                        vehicleTransactionLogModel.WorkOrder_Id = _workOrderId;
                        vehicleTransactionLogModel.Task_Id = task.Id;
                        await _vehicleTransactionLogService.Create(vehicleTransactionLogModel);
                    }
                }

                ActivityIndicatorCompleteTask.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutDeliveryInformation.IsVisible = true;

                // Uses the work order id from the first task's details loaded in LoadPage.
                await Navigation.PushAsync(new WorkOrderDetailSecondPage(_taskModel.WorkOrder_Id));
            }
            catch (Exception ex)
            {
                // Any failure, from location, services or navigation, restores the form so the
                // user can retry, then reports the exception with page, method and message
                // properties.
                await DisplayAlert("Bağlantı Hatası!", "Lütfen tekrar deneyiniz.", "Tamam");
                ActivityIndicatorCompleteTask.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutDeliveryInformation.IsVisible = true;

                var properties = new Dictionary<String, String>
                        {
                            { "Page", "DeliveryInformationSecondPage" },
                            { "Method", "ButtonComplete_Clicked" },
                            { "Message", ex.Message }
                        };
                Crashes.TrackError(ex, properties);
            }
        }
    }
}
