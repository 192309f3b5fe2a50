/*
 * A popup records why the selected tasks of one work order could not be delivered or collected.
 * The constructor stores the calling page, the work order id and the tasks, reads system parameter
 * "004" into a flag, and starts filling the reason picker. On save, each task gets a location log
 * when a device position is available, the chosen reason, status 2 and zeroed detail quantities,
 * and is then updated through the tasks service. Afterwards the popup closes and the calling page
 * is either reloaded or made to push the work order detail page, depending on the flag. Closing
 * the popup broadcasts a message on the App instance.
 */
using Ellevel.MTS.MobileApp.Codes.Helpers;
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
    public partial class ReasonForNotBeingDelivered : Rg.Plugins.Popup.Pages.PopupPage
    {
        private List<TaskModel> _taskModels;

        private readonly NotDeliveredReasonsService _notDeliveredReasonsServices = new NotDeliveredReasonsService();
        private readonly VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        private readonly WorkOrderService _workOrderService = new WorkOrderService();
        private readonly TasksService _service = new TasksService();

        private long _workOrderId;
        private List<long> _taskIds;

        GeoLocationService _geoLocationService;

        bool prm_SecerekUrunTeslim = false;

        private TaskDetailSecondPage _mainpage;

        public ReasonForNotBeingDelivered(TaskDetailSecondPage mainpage, long workOrderId, List<TaskModel> selectedTasks)
        {
            _mainpage = mainpage;
            InitializeComponent();
            _workOrderId = workOrderId;
            _taskModels = selectedTasks;
            _geoLocationService = new GeoLocationService();
            // The first parameter with code "004" decides the flag: if none exists or its value is
            // 0 the flag stays false, and any other value sets it true.
            prm_SecerekUrunTeslim = (Settings.SystemParameters.Where(x => x.parametre_kod == "004").FirstOrDefault()?.parametre_deger ?? 0) != 0;

            LoadPage();
        }

        /// <summary>
        /// This is started without await from the constructor, so the page can show before the
        /// reasons arrive. The title is chosen from the first task only, so the list must not be
        /// empty. OperationType 0 gives the delivery wording, 1 gives the collection wording, and
        /// any other value leaves the title unset.
        /// </summary>
        private async void LoadPage()
        {
            var notDeliveredTaskReasons = await _notDeliveredReasonsServices.All();
            PickerNonDeliveredTask.ItemsSource = notDeliveredTaskReasons.ToList();
            PickerNonDeliveredTask.ItemDisplayBinding = new Binding("Description");

            if (_taskModels[0].OperationType == 0)
            {
                Title = "Teslim edilememe nedeni";
                PickerNonDeliveredTask.Title = $"{Title} seçiniz";
            }
            else if (_taskModels[0].OperationType == 1)
            {
                Title = "Toplayamama nedeni";
                PickerNonDeliveredTask.Title = $"{Title} seçiniz";
            }
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // SelectedIndex is -1 while no reason is chosen, so the method returns here before any
            // task or log is touched.
            if (PickerNonDeliveredTask.SelectedIndex == -1)
            {
                await DisplayAlert("Uyarı!", "Lütfen bir neden seçiniz.", "Tamam");
                PickerNonDeliveredTask.Focus();
                return;
            }
            try
            {
                // The popup content is hidden behind the activity indicator until saving ends or
                // fails.
                ActivityIndicatorAfterSave.IsVisible = true;
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                AbsoluteLayoutPopup.IsVisible = false;

                DevicePosition position = await _geoLocationService.GetLocationFromDevice();

                foreach (TaskModel _taskModel in _taskModels)
                {
                    // The location log is skipped when no position was obtained, but the task is
                    // still marked and updated.
                    if (position != null)
                    {
                        VehicleTransactionLogModel mainLog = new VehicleTransactionLogModel();
                        mainLog.MovementType = Convert.ToDecimal(decimal.One);
                        mainLog.Longitude = position.Longitude;
                        mainLog.Latitude = position.Latitude;
                        mainLog.Vehicle_Id = App.LoggedInUser.SelectedVehicle_Id;
                        mainLog.User_Id = App.LoggedInUser.Id;
                        mainLog.WorkOrder_Id = _workOrderId;
                        mainLog.Task_Id = _taskModel.Id;
                        await _vehicleTransactionLogService.Create(mainLog);
                    }

                    // The cast relies on the picker holding the reason models that LoadPage bound.
                    _taskModel.NotDeliveredReason_Id = (PickerNonDeliveredTask.SelectedItem as Models.NotDeliveredReasonModel).Id;
                    _taskModel.Status = 2m;

                    // Nothing was handed over, so every detail quantity is set to zero and its
                    // missing-item reason is cleared.
                    foreach (TaskDetailModel taskDetailModel in _taskModel.TaskDetails)
                    {
                        taskDetailModel.Teslim_miktar = decimal.Zero;
                        taskDetailModel.MissingDetail_ReasonId = 0;
                    }

                    // Tasks are updated one at a time. If a later update throws, the earlier tasks
                    // stay saved and the catch block shows the popup again.
                    await _service.Update(_taskModel.WorkOrder_Id, _taskModel.Id, _taskModel);
                }
                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = false;
                // The popup is removed first, so the follow-up page work happens on the calling
                // page.
                await PopupNavigation.Instance.PopAsync();

                // With the parameter on, the calling page is refreshed in place; otherwise the
                // work order detail page is pushed from the calling page, since the closed popup
                // is on no navigation stack.
                if (prm_SecerekUrunTeslim)
                {
                    await _mainpage.LoadPage();
                }
                else
                {
                    await _mainpage.Navigation.PushAsync(new WorkOrderDetailSecondPage(_workOrderId));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Uyarı!", "Hata oluştu. Lütfen tekrar deneyiniz!", "Tamam");

                // Restores the popup content so the user can pick again or cancel after the error.
                ActivityIndicatorAfterSave.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                AbsoluteLayoutPopup.IsVisible = true;
                Dictionary<string, string> properties = new Dictionary<string, string>{
                    { "Page", this.GetType().Name},
                    { "Method", "ButtonSave_Clicked" },
                    { "UserCode", ""},
                    { "CreatedAt",  DateTime.Now.ToString()},
                    { "Message",  ex.Message}
                 };

                Analytics.TrackEvent(this.GetType().Name, properties);
            }
        }

        private async void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so only the buttons close the
            // popup.
            return true;
        }

        async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs on save and on cancel alike, so subscribers of "OnTaskNotDelivered" are
            // notified whenever the popup goes away.
            MessagingCenter.Send((App)Application.Current, "OnTaskNotDelivered");
        }
    }
}
