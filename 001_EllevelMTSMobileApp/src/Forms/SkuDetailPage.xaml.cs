/*
 * Lists a task's detail rows and lets the user mark them all as delivered. Each time the page
 * appears, it fetches the task again through TasksService, shades alternate rows, decides which
 * rows show an icon, fills the task's ToplamMiktar and TeslimMiktar totals, and binds the task to
 * the page. The delivery button sets every detail to status 1, saves through Update and opens
 * TaskDetailSecondPage. Selecting a row opens SkuDetailEditPage for that row.
 */
using System;
using System.Linq;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkuDetailPage : ContentPage
    {
        /// <summary>
        /// The ids are kept so that each handler can fetch the task again instead of reusing a
        /// cached model.
        /// </summary>
        long _taskId;
        long _workOrderId;
        TaskModel _taskModel;
        TasksService _services = new TasksService();

        public SkuDetailPage(long workOrderId, long taskId)
        {
            InitializeComponent();
            _taskId = taskId;
            _workOrderId = workOrderId;
            // LoadPage only calls OnAppearing, so the data is loaded at construction and again
            // when the page appears.
            LoadPage(_workOrderId, _taskId);
        }

        protected async override void OnAppearing()
        {
            var task = await _services.GetTaskWithDetails(_taskId);
            Skus.IsVisible = task.TaskDetails.Count != 0;

            // Status 2 hides the button. Otherwise the button shows only if at least one detail
            // still has status 0.
            if (task.Status == 2)            
                ButtonSkuDelivery.IsVisible = false;

            else if(task.TaskDetails.Count > 0)
            {
                var taskDetailsWhereStatus0Count= task.TaskDetails.Where(x => x.Status == 0).ToList().Count;
                if (taskDetailsWhereStatus0Count > 0)
                    ButtonSkuDelivery.IsVisible = true;
                else
                    ButtonSkuDelivery.IsVisible = false;
            }
            else
                ButtonSkuDelivery.IsVisible = false;



            int rowCounter = 0;
            foreach (TaskDetailModel item in task.TaskDetails)
            {
                // Rows alternate by index: rows 0 and 2 are light blue and row 1 is transparent.
                item.BackColor = rowCounter % 2 == 0 ?
                             Color.LightBlue : Color.Transparent;
                ++rowCounter;

                // A row shows its icon if its status is 1 or if it has a missing-detail reason.
                if (item.Status == 1 || item.MissingDetail_ReasonId != 0)
                    item.ShowIcon = true;
                else
                    item.ShowIcon = false;
            }

            // The summed quantities are cast to int for the totals.
            task.ToplamMiktar= (int)task.TaskDetails.Select(x => x.Sip_miktar).Sum();
            task.TeslimMiktar= (int)task.TaskDetails.Select(x => x.Teslim_miktar).Sum();

            ListViewSkus.ItemsSource = task.TaskDetails;

            // Only OperationType 0 or 1 sets the button label. Any other value leaves it
            // unchanged.
            if (task.OperationType == 0)
            {
                task.Label_ButtonSkuDelivery = "Ürün Teslimi Tamamla";
            }
            else if (task.OperationType == 1)
            {
                task.Label_ButtonSkuDelivery = "Ürün Toplamayı Tamamla";
            }

            BindingContext = task;

        }



        void LoadPage(long _workOrderId, long _taskId)
        {
            OnAppearing();
        }

        async void ButtonSkuDelivery_Clicked(System.Object sender, System.EventArgs e)
        {
            TaskModel task = await _services.GetTaskWithDetails(_taskId);
            // If the task has no details, nothing is saved and no navigation happens.
            if (task.TaskDetails.Count > 0)
            {
                // bütün ürünlerin statüleri 1 kabul ediliyor

                foreach (var item in task.TaskDetails)
                {
                    item.Status = Convert.ToInt32(1);
                    // A row with reason 0 and Sip_miktar 5 gets Teslim_miktar 5. A row with a
                    // reason keeps its delivered amount.
                    if (item.MissingDetail_ReasonId == 0)
                    {
                        item.Teslim_miktar = item.Sip_miktar;
                    }
                }
                // The save completes before the button is hidden, the alert is shown and the next
                // page opens.
                await _services.Update(_workOrderId, _taskId, task);

                ButtonSkuDelivery.IsVisible = false;
                await DisplayAlert("", "Paket bilgisi başarılı şekilde güncellenmiştir!", "Tamam");                

                await Navigation.PushAsync(new TaskDetailSecondPage(_workOrderId, _taskId));

            }
        }



        async void ListViewSkus_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TaskDetailModel;
            if (item != null)
            {
                await Navigation.PushAsync(new SkuDetailEditPage(_workOrderId, _taskId, item.Id, item.Sku));
                ((ListView)sender).SelectedItem = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {

            Navigation.PushAsync(new TaskDetailSecondPage(_workOrderId, _taskId));
            // Returning true suppresses the default back action. TaskDetailSecondPage is pushed
            // instead.
            return true;
        }


    }
}
