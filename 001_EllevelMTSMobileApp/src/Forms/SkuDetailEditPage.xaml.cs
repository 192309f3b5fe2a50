/*
 * Lets the user enter the delivered or collected quantity for one line of a task, then either
 * saves it or sends the user on to choose a reason for the difference. OnAppearing reloads the
 * task with its details through TasksService and finds the line whose Id matches the line id given
 * to the constructor. It binds the page to that line and decides from task and line status whether
 * the quantity entry and the delivery button can be used. The button handler compares the entered
 * amount with the line's Sip_miktar. An exact match writes Teslim_miktar back through Update and
 * pops the page; a mismatch shows an alert or opens ReasonForMissingOrder, depending on the
 * operation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkuDetailEditPage : ContentPage
    {
        private long _taskId;
        /// <summary>
        /// Matches a TaskDetail Id, not the SKU; it picks the line to edit and is forwarded to the
        /// reason page.
        /// </summary>
        private long _lineId;
        private string _skuId;
        private long _workOrderId;

       
        public SkuDetailEditPage(long workOrderId, long taskId,long Id, string skuId)
        {
            InitializeComponent();
            _taskId = taskId;
            _workOrderId = workOrderId;
            _skuId = skuId;
            _lineId = Id;

            // LoadPage only runs OnAppearing, which is async void, so loading starts here without
            // being awaited and the fields may be filled after the constructor returns.
            LoadPage(_workOrderId, _taskId, _skuId);
            OnAppearing();
        }

        private readonly TasksService _services = new TasksService();
        private TaskModel _taskModel = new TaskModel();
        /// <summary>
        /// Replaced on every OnAppearing with the matched line, so it can become null when no line
        /// matches.
        /// </summary>
        private TaskDetailModel _taskDetailModel = new TaskDetailModel();

        protected override async void OnAppearing()
        {
             // The whole task is fetched again on each appearance, so statuses are current when
             // the user returns from the reason page.
             _taskModel = await _services.GetTaskWithDetails(_taskId);
             // FirstOrDefault yields null when no detail has this id; the button is then hidden
             // and the page binds to null.
             var taskDetail = _taskModel.TaskDetails.Where(x => x.Id == _lineId).FirstOrDefault();

            ButtonSkuEditDelivery.IsVisible = taskDetail != null;
            EntryMiktar.Focus();
            // This runs before BindingContext is set below, so Text comes from any earlier binding
            // and is null on a first load; the check keeps Length from throwing.
            if (EntryMiktar.Text != null)
            {
                EntryMiktar.SelectionLength = EntryMiktar.Text.Length;
                EntryMiktar.CursorPosition = EntryMiktar.Text.Length;
            }

            // Operation types 0 and 1 each get their own button label; any other value leaves the
            // label unchanged.
            if (taskDetail != null && _taskModel.OperationType == 0)
            {
                taskDetail.Label_ButtonSkuDelivery = "Teslimi Tamamla";
            }
            else if (taskDetail != null && _taskModel.OperationType == 1)
            {
                taskDetail.Label_ButtonSkuDelivery = "Toplamayı Tamamla";
            }
            // Task status 2 hides the button whatever the line status is. Otherwise line status 0
            // keeps editing open and any other line status locks the entry and hides the button.
            if (_taskModel.Status==2)
            {
                ButtonSkuEditDelivery.IsVisible = false;
            }
            else if (taskDetail != null)
            {

                if (taskDetail.Status == 0)
                {
                    ButtonSkuEditDelivery.IsVisible = true;
                    EntryMiktar.IsEnabled = true;
                }
                else
                {

                    ButtonSkuEditDelivery.IsVisible = false;
                    EntryMiktar.IsEnabled = false;
                }
            }

            // The delivery handler reads Sip_miktar from this field, so it depends on a load
            // having finished.
            _taskDetailModel = taskDetail;
            BindingContext = taskDetail;

        }

        private void LoadPage(long _workOrderId, long _taskId, string _skuId)
        {
            OnAppearing();
        }

        /// <summary>
        /// Goes back without saving anything.
        /// </summary>
        private async void ButtonSkuEditCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();

        }


        private async void ButtonSkuEditDelivery_Clicked(object sender, EventArgs e)
        {
            // The text is read with the device's current culture. Empty or unreadable text reads as
            // 0, which falls into the shortfall branch whenever the order amount is above zero.
            decimal.TryParse(EntryMiktar.Text, out var realQuantity);

            // Type 0 refuses an excess outright, while type 1 asks for a reason for both shortfall
            // and excess. For example, with Sip_miktar 10 and an entry of 12, type 0 shows an
            // alert and returns, and type 1 opens the reason page.
            if (_taskModel.OperationType == 0)
            {
                if (realQuantity < _taskDetailModel.Sip_miktar)
                {
                   
                    try
                    {
                        // DisplayAlert returns true only for the first button. The entered
                        // quantity and operation type go to the reason page, and nothing is saved
                        // from this branch.
                        var answer = await DisplayAlert("Uyarı", "Teslim etmeniz gereken miktardan eksik değer girdiniz.Lütfen eksik teslim sebebi seçiniz!", "Tamam", "Kapat");
                        if (answer)
                        {
                            await Navigation.PushAsync(new ReasonForMissingOrder(_workOrderId,_taskId,_lineId, _skuId, realQuantity, _taskModel.OperationType, "Eksik ürün teslim nedeni"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the alert or the navigation is sent as an App Center
                        // event instead of being rethrown. CreatedAt is local time formatted with
                        // the current culture.
                        var log = new Dictionary<string, string>
                        {
                            {"Page","SkuDetailEditPage" },
                            {"Method","ButtonSkuEditDelivery_Clicked_Distribution" },
                            {"UserCode","" },
                            {"CreatedAt",DateTime.Now.ToString() },
                            {"Message",ex.Message }
                        };

                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SkuDetailEditPage", log);
                    }

                }
                else
                  if (realQuantity > _taskDetailModel.Sip_miktar)
                {
                    await DisplayAlert("Uyarı", "Teslim miktarı sipariş miktarından fazla olamaz!", "Tamam");
                    return;
                }
                else
                {
                    // Edits the entry inside _taskModel.TaskDetails, because that list is what
                    // Update sends.
                    var currentTask = _taskModel.TaskDetails.Where(x => x.Id == _lineId).FirstOrDefault();
                    if (currentTask != null)
                    {
                        // On an exact match the reason id is reset to 0, so an earlier shortfall
                        // reason is not kept.
                        currentTask.MissingDetail_ReasonId = 0;

                        currentTask.Teslim_miktar = realQuantity;
                        // RelatedTasks is cleared on the in-memory model before the whole task is
                        // sent and stays null in _taskModel afterwards.
                        _taskModel.RelatedTasks  = null; 
                        await _services.Update(_workOrderId, _taskId, _taskModel);
                        // The page is popped only after the Update task has completed.
                        await Navigation.PopAsync();
                    }
                }
            }
            else if (_taskModel.OperationType == 1)
            {
                // Collection works like delivery for a shortfall, with its own alert text and
                // reason-page title.
                if (realQuantity < _taskDetailModel.Sip_miktar)
                {

                    try
                    {
                        var answer = await DisplayAlert("Uyarı", "Teslim almanız gereken miktardan eksik değer girdiniz.Lütfen eksik teslim alma sebebi seçiniz!", "Tamam", "Kapat");
                        if (answer)
                        {
                            await Navigation.PushAsync(new ReasonForMissingOrder(_workOrderId,_taskId,_lineId, _skuId, realQuantity, _taskModel.OperationType, "Eksik ürün toplama nedeni"));
                        }
                    }
                    catch (Exception ex)
                    {
                        var log = new Dictionary<string, string>
                        {
                            {"Page","SkuDetailEditPage" },
                            {"Method","ButtonSkuEditDelivery_Clicked_Collection" },
                            {"UserCode","" },
                            {"CreatedAt",DateTime.Now.ToString() },
                            {"Message",ex.Message }
                        };

                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SkuDetailEditPage", log);
                    }

                }
                else
                    if (realQuantity > _taskDetailModel.Sip_miktar)
                {
                    try
                    {
                        // Unlike delivery, an excess in collection is allowed once the user
                        // chooses a reason on the next page.
                        var answer = await DisplayAlert("Uyarı", "Teslim almanız gereken miktardan fazla değer girdiniz.Lütfen fazla teslim alma sebebi seçiniz!", "Tamam", "Kapat");
                        if (answer)
                        {
                            await Navigation.PushAsync(new ReasonForMissingOrder(_workOrderId,_taskId,_lineId, _skuId, realQuantity, _taskModel.OperationType, "Fazla ürün toplama nedeni"));
                        }

                    }
                    catch (Exception ex)
                    {
                        var log = new Dictionary<string, string>
                        {
                            {"Page","SkuDetailEditPage" },
                            {"Method","ButtonSkuEditDelivery_Clicked_Collection" },
                            {"UserCode","" },
                            {"CreatedAt",DateTime.Now.ToString() },
                            {"Message",ex.Message }
                        };

                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SkuDetailEditPage", log);
                    }
                }
                else
                {
                    // Same save path as the delivery branch: the reason is cleared, the quantity
                    // is written, the task is updated and the page is popped.
                    var currentTask = _taskModel.TaskDetails.Where(x => x.Id == _lineId).FirstOrDefault();
                    if (currentTask != null)
                    {
                        currentTask.MissingDetail_ReasonId = 0;

                        currentTask.Teslim_miktar = realQuantity;
                        _taskModel.RelatedTasks = null;
                        await _services.Update(_workOrderId, _taskId, _taskModel);
                        await Navigation.PopAsync();
                    }
                }

            }

        }
    }
}
