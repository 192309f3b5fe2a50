/*
 * Shows the work orders for one user and vehicle in two tabs. The active tab holds orders with
 * status 0, 1 or 3, and the completed tab holds the five newest orders with status 2. Each handler
 * fetches through the shared WorkOrderService, using the ids stored by the constructor. It then
 * gives every model display text and colors taken from Status and OperationType, and binds the
 * result to its ListView. Only the first load also fills Settings.SystemParameters. Pressing back
 * asks before closing the app, and tapping an active order or a cancel button pushes another page.
 */
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Kept in fields so the refresh and toolbar handlers, which get no ids as arguments, query
        /// the same vehicle and user as the first load.
        /// </summary>
        long _vehicleId;
        long _userId;

        /// <summary>
        /// One service instance is shared by every fetch on this page.
        /// </summary>
        WorkOrderService _service = new WorkOrderService();

        public MainPage(long userId, long vehicleId)
        {
            InitializeComponent();

            _vehicleId = vehicleId;
            _userId = userId;
            // LoadPage is async void, so the constructor returns before any data arrives, and the
            // lists stay empty until both fetches and the parameter load finish.
            LoadPage(userId, vehicleId);
        }

        async void LoadPage(long userId, long vehicleId)
        {
            this._vehicleId = vehicleId;

            // Status codes are passed as decimals: 0, 1 and 3 make up the active list and 2 the
            // completed list. The two calls run one after the other.
            var activeWorkOrders = await _service.All(_vehicleId, userId, new System.Collections.Generic.List<decimal> { 0, 1, 3 });
            var completedWorkOrders = await _service.All(_vehicleId, userId, new System.Collections.Generic.List<decimal> { 2 });

            var _sysParameterService = new SysParameterService();

            // Loaded after both work-order fetches and only here, so the refresh and toolbar
            // handlers keep the parameters from the first load.
            Settings.SystemParameters = await _sysParameterService.All();

            if (activeWorkOrders.Count > 0)
            {
                foreach (var item in activeWorkOrders)
                {
                    item.TargetFirmState = item.TargetFirmState;
                    // Status 1 gets "Orange" and every other status the hex color. OperationType 0
                    // gets the first color and label, and any other value, such as 1 or 5, gets
                    // the second.
                    item.WorkOrderStatusColor = item.Status == 1 ? "Orange" : "#b71c1c";
                    item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                    item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                    // A status outside 0, 1 and 3 leaves WorkOrderStatus as the service delivered
                    // it.
                    if (item.Status == 1)
                        item.WorkOrderStatus = "Devam Ediyor";
                    else if (item.Status == 0)
                        item.WorkOrderStatus = "Açık";
                    else if (item.Status == 3)
                        item.WorkOrderStatus = "Duraklatıldı";
                    item.TaskCount = item.GroupedTaskCount;
                }
                // Bound only when there are orders, so an empty result leaves the list unbound and
                // shows the alert instead.
                ListViewActiveWorkOrders.ItemsSource = activeWorkOrders;
            }
            else
            {
                // Only the first load shows this alert. The refresh handlers bind an empty result
                // without any message.
                await DisplayAlert("", "Aktif İş Emri Bulunmamaktadır", "Tamam");
            }


            if (completedWorkOrders.Count > 0)
            {
                // Keeps the five highest Ids: for Ids 3, 20, 7, 12, 9, 1 the list shows 20, 12, 9,
                // 7, 3. With no completed orders the list stays unbound and no alert appears.
                completedWorkOrders = completedWorkOrders.OrderByDescending(x => x.Id).Take(5).ToList();
                foreach (var item in completedWorkOrders)
                {
                    item.TargetFirmState = item.TargetFirmState;
                    item.TaskCount = item.GroupedTaskCount;
                    item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                    item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                    if (item.Status == 2)
                        item.WorkOrderStatus = "Kapalı";
                    else if (item.Status == 0)
                        item.WorkOrderStatus = "Açık";
                    else if (item.Status == 1)
                        item.WorkOrderStatus = "Devam Ediyor";
                }
                ListViewCompletedWorkOrders.ItemsSource = completedWorkOrders;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog is awaited inside a main-thread callback because this override has to
            // return its bool at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("Uyarı!", "Çıkmak istediğinizden emin misiniz?", "Evet", "Hayır");

                if (answer)
                {
                    var closer = DependencyService.Get<ICloseApplication>();
                    // Get returns null when no platform implementation is registered, and then a
                    // "yes" answer does nothing.
                    closer?.CloseApp();
                }
            });

            // Returning true blocks the default back navigation whatever the user answers in the
            // dialog.
            return true;
        }
        async void ListViewActiveWorkOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as WorkOrderModel;
            if (item != null)
            {
                // Selection is cleared after the push so the same row can be tapped again. Setting
                // it to null raises this handler once more, and the null check ends that call.
                await Navigation.PushAsync(new WorkOrderDetailSecondPage(item.Id));
                ((ListView)sender).SelectedItem = null;
            }
        }

        async void ListViewCompletedWorkOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        async void ListViewActiveWorkOrders_Refreshing(object sender, EventArgs e)
        {
            // Unlike the first load, an empty result is bound here and clears the list.
            var activeWorkOrders = await _service.All(_vehicleId, _userId, new System.Collections.Generic.List<decimal> { 0, 1, 3 });

            foreach (var item in activeWorkOrders)
            {
                item.TargetFirmState = item.TargetFirmState;
                item.WorkOrderStatusColor = item.Status == 1 ? "Orange" : "#b71c1c";
                item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                if (item.Status == 1)
                    item.WorkOrderStatus = "Devam Ediyor";
                else if (item.Status == 0)
                    item.WorkOrderStatus = "Açık";
                else if (item.Status == 3)
                    item.WorkOrderStatus = "Duraklatıldı";
                item.TaskCount = item.GroupedTaskCount;
            }

            ListViewActiveWorkOrders.ItemsSource = activeWorkOrders;
            // Stops the pull-to-refresh indicator once the new source is bound.
            ListViewActiveWorkOrders.EndRefresh();
        }
        async void ListViewCompletedWorkOrders_Refreshing(object sender, EventArgs e)
        {
            var completedWorkOrders = await _service.All(_vehicleId, _userId, new System.Collections.Generic.List<decimal> { 2 });
            // Same top-five cut by descending Id as the first load.
            completedWorkOrders = completedWorkOrders.OrderByDescending(x => x.Id).Take(5).ToList();

            foreach (var item in completedWorkOrders)
            {
                item.TargetFirmState = item.TargetFirmState;
                item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                if (item.Status == 2)
                    item.WorkOrderStatus = "Kapalı";
                else if (item.Status == 0)
                    item.WorkOrderStatus = "Açık";
                else if (item.Status == 1)
                    item.WorkOrderStatus = "Devam Ediyor";
                item.TaskCount = item.GroupedTaskCount;
            }

            ListViewCompletedWorkOrders.ItemsSource = completedWorkOrders;
            ListViewCompletedWorkOrders.EndRefresh();
        }

        /// <summary>
        /// Toolbar refresh labels statuses as pull-to-refresh does, paused (3) included.
        /// </summary>
        async void ActiveWorkOrdersToolbarItem_Activated(object sender, EventArgs e)
        {
            var activeWorkOrders = await _service.All(_vehicleId, _userId, new System.Collections.Generic.List<decimal> { 0, 1, 3 });

            foreach (var item in activeWorkOrders)
            {
                item.TargetFirmState = item.TargetFirmState;
                // Default label, overwritten below for status 1 and 3.
                item.WorkOrderStatus = item.Status == 2 ? "Kapalı" : "Açık";
                // The color rule matches the other active-list handlers: "Orange" only for status
                // 1.
                item.WorkOrderStatusColor = item.Status == 1 ? "Orange" : "#b71c1c";
                item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                if (item.Status == 1)
                    item.WorkOrderStatus = "Devam Ediyor";
                else if (item.Status == 3)
                    item.WorkOrderStatus = "Duraklatıldı";
                item.TaskCount = item.GroupedTaskCount;
            }

            ListViewActiveWorkOrders.ItemsSource = activeWorkOrders;
            // Ends any refresh indicator still showing on the active list after the toolbar
            // reload.
            ListViewActiveWorkOrders.EndRefresh();
        }
        async void CompletedWorkOrdersToolbarItem_Activated(object sender, EventArgs e)
        {
            var completedWorkOrders = await _service.All(_vehicleId, _userId, new System.Collections.Generic.List<decimal> { 2 });
            completedWorkOrders = completedWorkOrders.OrderByDescending(x => x.Id).Take(5).ToList();

            foreach (var item in completedWorkOrders)
            {
                item.Label_OperationType = item.OperationType == 0 ? "Dağıtım" : "Toplama";
                item.WorkOrderTypeColor = item.OperationType == 0 ? "#b71c1c" : "#1c89b7";
                item.TargetFirmState = item.TargetFirmState;
                // Only the label is set: status 2 gives "Kapalı" and any other value "Açık".
                // WorkOrderStatusColor is not assigned in any completed-list handler.
                item.WorkOrderStatus = item.Status == 2 ? "Kapalı" : "Açık";
                item.TaskCount = item.GroupedTaskCount;
            }

            ListViewCompletedWorkOrders.ItemsSource = completedWorkOrders;
            // Binds the trimmed list even when it is empty, then ends any refresh indicator.
            ListViewCompletedWorkOrders.EndRefresh();
        }

        async void ButtonWorkOrderCancel_Clicked(object sender, EventArgs e)
        {
            // CommandParameter must hold text that Convert.ToInt64 accepts, such as "42". A null
            // parameter fails on ToString, and non-numeric text throws FormatException.
            var workOrderId = Convert.ToInt64(((Button)sender).CommandParameter.ToString());
            await Navigation.PushAsync(new ReasonForWorkOrderCancel(workOrderId));
        }
    }
}
