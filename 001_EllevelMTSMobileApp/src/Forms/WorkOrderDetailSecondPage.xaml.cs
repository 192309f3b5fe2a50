/*
 * Shows one work order on a Xamarin.Forms page and drives its lifecycle: starting it, pausing and
 * resuming it, completing it, cancelling it, and opening a Google Maps route through its open
 * tasks. Every handler looks the order up again through WorkOrderService by the id stored at
 * construction, changes its Status, saves it, and then writes a VehicleTransactionLogModel stamped
 * with the device position from GeoLocationService. Starting the order fills _activeSortedTasks
 * and subscribes to the shared CrossGeolocator position updates. After that, each position update
 * writes one log per open task, choosing the movement type by whether the stop lies within 150 m.
 * Completing the order stops that listening when it is active and replaces the application's main
 * page.
 */
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderDetailSecondPage : ContentPage
    {
        /// <summary>
        /// Each page instance creates its own service objects; none are shared with other pages
        /// through this code.
        /// </summary>
        WorkOrderService _service = new WorkOrderService();
        VehicleTransactionLogService _vehicleTransactionLogService = new VehicleTransactionLogService();
        WorkOrderModel _workOrderModel = new WorkOrderModel();
        GeoLocationService _geoLocationService = new GeoLocationService();
        /// <summary>
        /// Set once in the constructor; every handler reloads the order from the services by this
        /// id rather than keeping a copy.
        /// </summary>
        private long _workOrderId;

        /// <summary>
        /// Stays null until the begin handler fills it with the open tasks in route order. The
        /// position handler iterates it, and that handler is subscribed only after it has been
        /// assigned.
        /// </summary>
        private List<TaskModel> _activeSortedTasks;
        public WorkOrderDetailSecondPage(long workOrderId)
        {
            InitializeComponent();
            _workOrderId = workOrderId;
            // initPage runs here at construction and again in OnAppearing, so the page is filled
            // once when built and then again each time it appears.
            LoadPage(workOrderId);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            initPage(_workOrderId);
        }

        private async void LoadPage(long _workOrderId)
        {
            base.OnAppearing();
            // Also called after a timeout is closed, to refill the page from the saved order.
            initPage(_workOrderId);
        }

        private async void ButtonRoute_Clicked(object sender, EventArgs e)
        {

            string destinationCoordinates = "";
            // A fixed "." decimal separator keeps coordinates such as 41.1 from becoming "41,1"
            // under a culture that uses a comma. A comma there would corrupt the "lat,lng" pairs
            // and the "/" separated path.
            var nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            // These stay empty when the device gives no position; the empty strings are then
            // passed to Find and into the URL unchanged.
            string latitude = "";
            string longitude = "";

            try
            {
                var _currentLocation = await _geoLocationService.GetLocationFromDevice();
                if (_currentLocation != null)
                {
                    latitude = _currentLocation.Latitude.ToString(nfi);
                    longitude = _currentLocation.Longitude.ToString(nfi);
                }

                var _workOrder = await _service.Find(_workOrderId, latitude, longitude);

                // Dynamic routing orders the stops by SequenceNumber; otherwise the stops are
                // ordered by ShippingOrder.
                if (_workOrder.UseDynamicRouting == true)
                {
                    // Only open tasks (Status 0) with both coordinates non-zero become stops.
                    var _sortedTasks = _workOrder.Tasks.Where(t =>
                    t.Status == 0 &&
                    t.Latitude != 0 &&
                    t.Longitude != 0).OrderBy(t => t.SequenceNumber).ToList();

                    // Both coordinates at 0 are treated as "no start location", and the route is
                    // not opened.
                    if (_workOrder.Latitude == 0 && _workOrder.Longitude == 0)
                    {
                        await DisplayAlert("Uyarı!", "Başlangıç konum bilgileri tanımlı değil!", "Tamam");
                        return;
                    }

                    // This check covers every task, not only the open ones, so a closed task
                    // without a location also blocks the route.
                    if (_workOrder.Tasks.Any(t => t.Latitude == 0 && t.Longitude == 0))
                    {
                        await DisplayAlert("Uyarı!", "Teslim konumlarından biri tanımlı değil!", "Tamam");
                        return;
                    }

                    if (_sortedTasks.Count > 0)
                    {
                        // Example: open stops at (41.1,29.1) and (41.2,29.2) with the order at
                        // (41.3,29.3) give "41.1,29.1/41.2,29.2/41.3,29.3". The route visits the
                        // stops in order and ends back at the order's own location.
                        destinationCoordinates = string.Join("/", _sortedTasks.Select(rt => rt.Latitude.ToString(nfi) + "," + rt.Longitude.ToString(nfi)));
                        destinationCoordinates = destinationCoordinates + "/" + _workOrder.Latitude.ToString(nfi) +","+ _workOrder.Longitude.ToString(nfi);
                    }                        
                    else                   
                        destinationCoordinates = _workOrder.Latitude.ToString(nfi) + "," + _workOrder.Longitude.ToString(nfi);

                    // The device position follows "@", and each stop after it is one "/" separated
                    // segment of the directions path.
                    Device.OpenUri(new Uri(string.Format("https://www.google.com/maps/dir/@" + latitude + "," + longitude + "/" + destinationCoordinates + "/am=t/data=!5m1!1e1")));
                }

                else
                {

                    if (_workOrder.Latitude == 0 && _workOrder.Longitude == 0)
                    {
                        await DisplayAlert("Uyarı!", "Başlangıç konum bilgileri tanımlı değil!", "Tamam");
                        return;
                    }

                    if (_workOrder.Tasks.Any(t => t.Latitude == 0 && t.Longitude == 0))
                    {
                        await DisplayAlert("Uyarı!", "Teslim konumlarından biri tanımlı değil!", "Tamam");
                        return;
                    }

                    // In this branch both location checks run first, so every open task is known
                    // to have a location before it becomes a stop.
                    var _sortedTasks = _workOrder.Tasks.Where(t => t.Status == 0).OrderBy(t => t.ShippingOrder).ToList();
                    if (_sortedTasks.Count > 0)
                    {
                        destinationCoordinates = string.Join("/", _sortedTasks.Select(rt=> rt.Latitude.ToString(nfi) + "," + rt.Longitude.ToString(nfi)));
                        destinationCoordinates = destinationCoordinates + "/" + _workOrder.Latitude.ToString(nfi)+","+ _workOrder.Longitude.ToString(nfi);
                    }
                        
                    else
                        destinationCoordinates = _workOrder.Latitude.ToString(nfi) +"," + _workOrder.Longitude.ToString(nfi);

                    Device.OpenUri(new Uri(string.Format("https://www.google.com/maps/dir/@" + latitude + "," + longitude + "/" + destinationCoordinates + "/am=t/data=!5m1!1e1")));
                }


            }

            catch (Exception ex)
            {
                // Any failure in the lookup, the query or the Uri lands here. It shows one generic
                // alert and sends the exception message as an App Center analytics event with an
                // empty UserCode.
                await DisplayAlert("Uyarı!", "Hata oluştu.Lütfen tekrar deneyiniz!", "Tamam");
                var eventLog = new Dictionary<string, string>{
                { "Page", "WorkOrderDetailSecondPage" },
                { "Method", "ButtonRoute_Clicked" },
                { "UserCode", "" },
                { "CreatedAt", DateTime.Now.ToString() },
                { "Message", ex.Message}};

                Analytics.TrackEvent("WorkOrderDetailSecondPage", eventLog);
            }
        }

        private async void ListViewTasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The order is fetched again on each selection, so the status check sees the saved
            // state rather than the state from when the page was built.
            var workOrder = await _service.GetWorkOrder(_workOrderId);
            var task = e.SelectedItem as TaskModel;           

            // In these two statuses the tasks cannot be opened; the selection is only cleared.
            if (workOrder.Status == 0 || workOrder.Status == 3)
            {
                ((ListView)sender).SelectedItem = null;
                return;
            }
            
            // Clearing SelectedItem raises ItemSelected again with a null item, and this check
            // stops that second call from navigating.
            if (task != null)
            {
                // The selection is cleared after the push, so the same row can be tapped again
                // when the user returns.
                await Navigation.PushAsync(new TaskDetailSecondPage(task.WorkOrder_Id, task.Id));
                ((ListView)sender).SelectedItem = null;
            }
        }

        private async void ButtonWorkOrderComplete_Clicked(object sender, EventArgs e)
        {
            // The detail stack is hidden and the busy overlay shown until either the try or the
            // catch path restores them.
            ActivityIndicatorBeginWorkOrder.IsVisible = true;
            AbsoluteLayoutActivityIndicatorr.IsVisible = true;
            StackLayoutWorkOrderDetail.IsVisible = false;

            var workOrderModel = await _service.GetWorkOrder(_workOrderId);           
            workOrderModel.Status = 2;
            workOrderModel.ActualDeliveryDate = DateTime.Now;

            // The update runs before the try block, so the order is already saved with Status 2
            // even when the location step below fails. An exception from this update is not caught
            // by the handler below.
            await _service.Update(_workOrderId, workOrderModel);

            try
            {
                // DesiredAccuracy is set in metres on the shared CrossGeolocator instance, the
                // same instance whose listening the begin handler started.
                IGeolocator locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var _currentLocation = await _geoLocationService.GetLocationFromDevice();
                // Without a position fix, no completion log is written, but the order still counts
                // as completed.
                if (_currentLocation != null)
                {                    
                    var _transactionLog = new VehicleTransactionLogModel();
                    _transactionLog.MovementType = Convert.ToDecimal(1);
                    _transactionLog.Longitude = _currentLocation.Longitude;
                    _transactionLog.Latitude = _currentLocation.Latitude;
                    _transactionLog.CreatedAt = DateTime.Now;
                    _transactionLog.Vehicle_Id = workOrderModel.Vehicle_Id;
                    _transactionLog.User_Id = App.LoggedInUser.Id;
                    _transactionLog.WorkOrder_Id = this._workOrderId;
                    await _vehicleTransactionLogService.Create(_transactionLog);                   
                }

                // Ends the position updates started by the begin handler, which stops further
                // per-task distance logs.
                if (locator.IsGeolocationEnabled && locator.IsListening)
                {
                    await locator.StopListeningAsync();
                }

                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;


                await DisplayAlert("", "İş Emri Tamamlandı", "Tamam");

                // Replacing MainPage discards this page and its navigation stack, rebuilding the
                // main page for the logged-in user and selected vehicle.
                Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id,App.LoggedInUser.SelectedVehicle_Id);
            }


            catch (Exception ex)
            {
                // Any exception in the try block shows this location message, whether or not the
                // failure came from location.
                await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen konum bilginizi açıp tekrar deneyiniz!", "Tamam");

                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;

                var errorLog = new Dictionary<String, String>()
                {
                    {"Page","WorkOrderDetailSecondPage"},
                    {"Method","ButtonWorkOrderComplete_Clicked"},
                    {"Message",ex.Message}
                };

                // Unlike the route and begin handlers, this failure goes to App Center Crashes
                // with the exception rather than to Analytics.
                Crashes.TrackError(ex, errorLog);
            }

        }

        private async void ButtonWorkOrderBegin_Clicked(object sender, EventArgs e)
        {
            ActivityIndicatorBeginWorkOrder.IsVisible = true;
            AbsoluteLayoutActivityIndicatorr.IsVisible = true;
            StackLayoutWorkOrderDetail.IsVisible = false;

            var _beginWorkOrder = await _service.GetWorkOrder(_workOrderId);
            _beginWorkOrder.Status = 1;
            // Tasks is nulled on the copy sent to Update, and the order is then read again through
            // Find to obtain its tasks and the saved status.
            _beginWorkOrder.Tasks = null;
            await _service.Update(_workOrderId, _beginWorkOrder);
            var workOrderModel = await _service.Find(_workOrderId);

            // The controls switch to the in-progress layout only when the reloaded order really
            // has Status 1.
            if (workOrderModel.Status == 1)
            {
                ButtonBeginWorkOrder.IsVisible = false;
                ButtonCancelWorkOrder.IsVisible = false;
                ButtonTimeOut.IsVisible = true;
                WorkOrderHeaderGrid.BackgroundColor = Color.Orange;
                LabelWorkOrderStatus.Text = "Devam Ediyor";
                LabelWorkOrderStatus.TextColor = Color.Orange;
                LabelWorkOrderTasks.IsVisible = true;
            }

            if (workOrderModel.UseDynamicRouting == true)
            {
                // The same ordering keys as the route builder are used, but here only Status 0 is
                // filtered, so stops without coordinates are kept.
                var sortedTasks = workOrderModel.Tasks.Where(t => t.Status == 0).OrderBy(t => t.SequenceNumber).ToList();
                _activeSortedTasks = sortedTasks;
            }

            else
            {
                var sortedTasks = workOrderModel.Tasks.Where(t => t.Status == 0).OrderBy(t => t.ShippingOrder).ToList();
                _activeSortedTasks = sortedTasks;
            }

            // Each new position is measured against the open stops until the order is completed.
            CrossGeolocator.Current.PositionChanged += CrossGeolocator_Current_PositionChanged;
            // Plugin.Geolocator reports a new position at most every 10 seconds and only after at
            // least 10 metres of movement.
            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(10), 10);

            try
            {
                var currentLocation = await _geoLocationService.GetLocationFromDevice();
                // The busy indicator is hidden once the lookup ends; with no fix no log is written.
                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;
                if (currentLocation != null)
                {
                    // A start log with movement type 0 is written at the position where the order
                    // was begun.
                    var _transaction = new VehicleTransactionLogModel();
                    _transaction.MovementType = Convert.ToDecimal(0);
                    _transaction.Longitude = currentLocation.Longitude;
                    _transaction.Latitude = currentLocation.Latitude;
                    _transaction.CreatedAt = DateTime.Now;
                    _transaction.Vehicle_Id = workOrderModel.Vehicle_Id;
                    _transaction.User_Id = App.LoggedInUser.Id;
                    _transaction.WorkOrder_Id = this._workOrderId;
                    await _vehicleTransactionLogService.Create(_transaction);

                    AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                }
            }

            catch (Exception ex)
            {
                // This catch covers only the location lookup and the log write; the status update
                // and the listener setup above run outside it.
                await DisplayAlert("Uyarı!", "Hata Oluştu.Tekrar deneyiniz!", "Tamam");

                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;

                var eventLog = new Dictionary<string, string>{
                { "Page", "WorkOrderDetailSecondPage" },
                { "Method", "ButtonWorkOrderBegin_Clicked" },
                { "UserCode", "" },
                { "CreatedAt", DateTime.Now.ToString() },
                { "Message", ex.Message}};

                Analytics.TrackEvent("WorkOrderDetailSecondPage", eventLog);
            }
        }

        private void CrossGeolocator_Current_PositionChanged(object sender, PositionEventArgs e)
        {
            // The handler posts its work to the UI thread and returns at once, so several updates
            // can be in flight if the service calls are slow.
            Device.BeginInvokeOnMainThread(async () => {

                Position newPosition = e.Position;

                // The order is fetched on every update only to read Vehicle_Id for the logs.
                var _workOrder = await _service.GetWorkOrder(_workOrderId);
                // The Earth radius is in metres, so the computed distance is in metres too.
                int radius = 6378137;

                // Dividing degrees by 180/π converts them to radians; for example, 41° becomes
                // about 0.7156 rad.
                double lat1 = (newPosition.Latitude / (180 / Math.PI));
                double long1 = (newPosition.Longitude / (180 / Math.PI));

                // Each open task gets its own log entry per update, so three open tasks produce
                // three logs for one position change.
                foreach (var task in _activeSortedTasks)
                {
                double lat2 = (Convert.ToDouble(task.Latitude) / (180 / Math.PI));
                double long2 = (Convert.ToDouble(task.Longitude) / (180 / Math.PI));
                // Great-circle distance by the spherical law of cosines with an Earth radius of
                // 6378137 m. Example: two points 0.001 degrees of latitude apart give about
                // 0.0000175 rad times the radius, roughly 111 m, which is inside the 150 m band. The
                // cosine is capped at 1, as rounding can push it above 1 at the stop itself.
                double distance = (Math.Acos(Math.Min(1, (Math.Sin(lat1) * Math.Sin(lat2)) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(long2 - long1))) * radius);

                // At or within 150 m of the stop, the entry gets movement type 3; farther away, it
                // gets type 4.
                if (distance <= 150)
                {
                    var logModel = new VehicleTransactionLogModel();
                    logModel.MovementType = Convert.ToDecimal(3);
                    logModel.Longitude = Convert.ToDecimal(newPosition.Longitude);
                    logModel.Latitude = Convert.ToDecimal(newPosition.Latitude);
                    logModel.CreatedAt = DateTime.Now;
                    logModel.Vehicle_Id = _workOrder.Vehicle_Id;
                    logModel.User_Id = App.LoggedInUser.Id;
                    logModel.WorkOrder_Id = _workOrderId;
                    await _vehicleTransactionLogService.Create(logModel);
                }

                else
                {
                    var logModel = new VehicleTransactionLogModel();
                    logModel.MovementType = Convert.ToDecimal(4);
                    logModel.Longitude = Convert.ToDecimal(newPosition.Longitude);
                    logModel.Latitude = Convert.ToDecimal(newPosition.Latitude);
                    logModel.CreatedAt = DateTime.Now;
                    logModel.Vehicle_Id = _workOrder.Vehicle_Id;
                    logModel.User_Id = App.LoggedInUser.Id;
                    logModel.WorkOrder_Id = _workOrderId;
                    await _vehicleTransactionLogService.Create(logModel);
                }

                }
            });
        }

        /// <summary>
        /// The popup is pushed without animation and receives the order id; the timeout state is
        /// recorded by that popup, not by this page.
        /// </summary>
        private async void ButtonTimeOut_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ReasonForTimeOut(_workOrderId),false);
        }

        private async void ButtonCloseTimeOut_Clicked(object sender, EventArgs e)
        {
            try
            {
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                ActivityIndicatorBeginWorkOrder.IsVisible = true;
                StackLayoutWorkOrderDetail.IsVisible = false;

                // Closing a timeout reloads the order, logs movement type 6 at the current
                // position when a fix is available, and then sets Status back to 1.
                var workOrderModel = await _service.GetWorkOrder(_workOrderId);

                var currentLocation = await _geoLocationService.GetLocationFromDevice();

                if (currentLocation != null)
                {
                    var _timeOut = new VehicleTransactionLogModel();
                    _timeOut.MovementType = Convert.ToDecimal(6);
                    _timeOut.Longitude = currentLocation.Longitude;
                    _timeOut.Latitude = currentLocation.Latitude;
                    _timeOut.Vehicle_Id = workOrderModel.Vehicle_Id;
                    _timeOut.User_Id = App.LoggedInUser.Id;
                    _timeOut.WorkOrder_Id = this._workOrderId;
                    await _vehicleTransactionLogService.Create(_timeOut);
                }

                workOrderModel.Status = 1;
                await _service.Update(_workOrderId, workOrderModel);

                // The timeout buttons are swapped back, so a new timeout can be started.
                ButtonTimeOut.IsVisible = true;
                ButtonCloseTimeOut.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;

                // Refills the page through initPage after the status change.
                LoadPage(_workOrderId);
            }

            catch (Exception ex)
            {

                // Any failure in the reload, the location lookup, the log write or the update
                // shows this location message.
                await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen konum bilginizi açıp tekrar deneyiniz!", "Tamam");

                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                StackLayoutWorkOrderDetail.IsVisible = true;

                var errorLog = new Dictionary<String, String>()
                {
                    {"Page","WorkOrderDetailSecondPage"},
                    {"Method","ButtonCloseTimeOut_Clicked"},
                    {"Message",ex.Message}
                };

                Crashes.TrackError(ex, errorLog);
            }

        }

        private async void ButtonWorkOrderCancel_Clicked(object sender, EventArgs e)
        {
            // The id comes from the button's CommandParameter rather than from _workOrderId;
            // ToString on a null parameter, or Convert.ToInt64 on a non-numeric one, throws.
            long workOrderId = Convert.ToInt64(((Button)sender).CommandParameter.ToString());
            await PopupNavigation.Instance.PushAsync(new ReasonForWorkOrderCancel(workOrderId),false);
        }

        protected override bool OnBackButtonPressed()
        {
            // The main page is rebuilt with the selected vehicle before the selected work order id
            // is cleared.
            Application.Current.MainPage = new MainMasterDetailPage(App.LoggedInUser.Id,App.LoggedInUser.SelectedVehicle_Id);
            App.LoggedInUser.SelectedWorkOrder_Id = 0;
            // Returning true consumes the back press, so the navigation stack is not popped and
            // the rebuilt main page is shown instead.
            return true;
        }
    }
}
