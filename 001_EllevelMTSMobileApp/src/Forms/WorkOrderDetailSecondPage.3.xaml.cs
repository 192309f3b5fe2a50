/*
 * Loads a work order from the service and adds display fields to it and its tasks: Turkish status
 * and operation labels, colors and row indices. It then picks the task order for the list and
 * shows or hides the action buttons according to the work order and task statuses. The loaded
 * order is kept in _workOrderModel and its id is stored on App.LoggedInUser. It becomes the page's
 * BindingContext only after every field is set. A failure raises an alert and is sent to App
 * Center Analytics.
 */
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Models.Enums;
using Ellevel.MTS.MobileApp.Codes.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    public partial class WorkOrderDetailSecondPage : ContentPage
    {
        /// <summary>
        /// Being async void, callers cannot await this, so every exception must be handled inside
        /// it.
        /// </summary>
        async void initPage(long workOrderId)
        {
            try
            {
                var workOrder = await this._service.Find(this._workOrderId);
                // The task with the highest SequenceNumber supplies the header's target state,
                // address and city.
                workOrder.TargetFirmState = workOrder.Tasks.OrderByDescending(t => t.SequenceNumber).FirstOrDefault().State;
                workOrder.TargetAddress3 = workOrder.Tasks.OrderByDescending(t => t.SequenceNumber).FirstOrDefault().TargetAddress3;
                workOrder.TargetFirmCity = workOrder.Tasks.OrderByDescending(t => t.SequenceNumber).FirstOrDefault().City;
                // This is a default; the chain below overwrites it for the four known statuses.
                // Any other status value stays "Açık" unless it is Closed.
                workOrder.WorkOrderStatus = workOrder.Status == (int)Enums.WorkOrderStatus.Closed ? "Kapalı" : "Açık";
                this._workOrderModel = workOrder;
                if (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Closed)
                {
                    workOrder.WorkOrderStatus = "Kapalı";
                }
                else
                if (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Paused)
                {
                    workOrder.WorkOrderStatus = "Duraklatıldı";
                }
                else
                if (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Open)
                {
                    workOrder.WorkOrderStatus = "Açık";
                }
                else
                if (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.InProgress)
                {
                    workOrder.WorkOrderStatus = "Devam Ediyor";
                }
                if (workOrder.OperationType == (int)Enums.OperationTypeEnum.Delivery)
                {
                    // An open delivery gets dark red (#b71c1c); delivery orders in any other
                    // status get orange.
                    workOrder.LabelColor = (workOrder.Status == (int)Enums.WorkOrderStatus.Open) ? "#b71c1c" :
                        "Orange";
                    workOrder.Label_OperationType = "Dağıtım";
                }
                else
                if (workOrder.OperationType == (int)Enums.OperationTypeEnum.Gathering)
                {
                    // Gathering uses the same rule with blue for open orders, so the color tells
                    // operation type only while the order is open.
                    workOrder.LabelColor = (workOrder.Status == (int)Enums.WorkOrderStatus.Open) ? "#1c89b7" :
                        "Orange";
                    workOrder.Label_OperationType = "Toplama";
                }
                foreach (var item in workOrder.Tasks)
                {
                    // A task without a third address line shows its city instead.
                    item.TargetAddress3 = item.TargetAddress3 != null ? item.TargetAddress3 : item.City;
                    // A not-delivered reason takes precedence over task status, so a completed
                    // task with a reason still turns red.
                    if (item.NotDeliveredReason_Id != 0)
                    {
                        item.CarColor = "Red";
                    }
                    else
                        if (item.Status == (decimal)(int)Enums.TaskStatus.Completed)
                    {
                        item.CarColor = "Green";
                    }
                    else
                            if (item.Status == (decimal)(int)Enums.TaskStatus.InProgress)
                    {
                        item.CarColor = "Orange";
                    }
                    else
                                if (item.Status == (decimal)(int)Enums.TaskStatus.Open)
                    {
                        item.CarColor = "Gray";
                    }
                }
                // Index is the task's position in the loaded list, before the sort used for
                // display below.
                for (var i = 0; i < workOrder.Tasks.Count; i++)
                {
                    workOrder.Tasks[i].Index = i;
                }
                foreach (var item in workOrder.Tasks)
                {
                    // Striping is keyed on Index, so it follows the loaded order rather than the
                    // displayed order.
                    item.BackColor = item.Index % 2 == 0 ? Color.LightBlue : Color.Transparent;
                }
                // With dynamic routing the list follows SequenceNumber; otherwise it follows the
                // planned ShippingOrder.
                if (workOrder.UseDynamicRouting)
                {
                    this.ListViewTasks.ItemsSource = workOrder.Tasks.OrderBy(t => t.SequenceNumber);
                }
                else
                {
                    this.ListViewTasks.ItemsSource = workOrder.Tasks.OrderBy(t => t.ShippingOrder);
                }
                // Only "Devam Ediyor" (in progress) is orange; every other status uses RGB
                // 183,28,28, the same red as #b71c1c.
                this.LabelWorkOrderStatus.TextColor = workOrder.WorkOrderStatus == "Devam Ediyor" ? Color.Orange : Color.FromRgb(183, 28, 28);
                // The nested conditions reduce to two cases. The label is visible when the order
                // is Closed, or when it is InProgress with at least one task not completed. For
                // example, an InProgress order whose three tasks are all completed gets false.
                this.LabelWorkOrderTasks.IsVisible = ((workOrder.Tasks.Count(t => t.Status == (decimal)Enums.TaskStatus.Open) > 0)) || (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Closed) || (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.InProgress) ? ((workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.InProgress) || (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Closed)) ? ((workOrder.Tasks.Count(t => t.Status != (decimal)Enums.TaskStatus.Completed) != 0)) || (workOrder.Status == (decimal)(int)Enums.WorkOrderStatus.Closed) ? workOrder.Status != (decimal)(int)Enums.WorkOrderStatus.Open : false : false : false;

                // A paused order swaps the time-out button for its closing counterpart and may
                // show the task label again.
                if (workOrder.Status == (decimal)Enums.WorkOrderStatus.Paused)
                {
                    this.ButtonTimeOut.IsVisible = false;
                    this.ButtonCloseTimeOut.IsVisible = true;
                    if (workOrder.Tasks.Count(t => t.Status == (decimal)(int)Enums.TaskStatus.Open) > 0)
                    {
                        this.LabelWorkOrderTasks.IsVisible = true;
                    }
                }
                // Counting non-completed tasks gives zero for an empty task list too, so a
                // non-closed order with no tasks also shows the complete button.
                this.ButtonCompleteWorkOrder.IsVisible = (workOrder.Tasks.Count(t => t.Status != (decimal)Enums.TaskStatus.Completed) == 0 && workOrder.Status != (decimal)Enums.WorkOrderStatus.Closed) ? true : false;
                // Beginning is offered only for an Open order with no completed task.
                this.ButtonBeginWorkOrder.IsVisible = (workOrder.Tasks.Count(t => t.Status == (decimal)Enums.TaskStatus.Completed) == 0 && workOrder.Status == (decimal)Enums.WorkOrderStatus.Open) ? true : false;
                this.ButtonCancelWorkOrder.IsVisible = workOrder.Status == (decimal)Enums.WorkOrderStatus.Open ? true : false;
                this.ButtonTimeOut.IsVisible = workOrder.Status == (decimal)Enums.WorkOrderStatus.InProgress ? true : false;
                // This records the selection on the shared logged-in user for use outside this
                // page.
                App.LoggedInUser.SelectedWorkOrder_Id = workOrder.Id;
                // The binding context is assigned last so that bindings read the fully derived
                // fields.
                this.BindingContext = workOrder;
            }
            catch (Exception ex)
            {
                // The alert is awaited before the analytics event is built. The event carries the
                // page, method, an empty user code, a local timestamp and the message.
                await DisplayAlert("Uyarı!", ex.Message, "Tamam");
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("Page", "WorkOrderDetailSecondPage");
                dict.Add("Method", "initPage");
                dict.Add("UserCode", "");
                dict.Add("CreatedAt", DateTime.Now.ToString());
                dict.Add("Message", ex.Message);
                Analytics.TrackEvent("WorkOrderDetailSecondPage", dict);
            }
        }
    }
}
