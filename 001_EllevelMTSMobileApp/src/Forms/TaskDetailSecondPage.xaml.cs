/*
 * Shows one task of a work order and its related tasks as a tickable list, and acts on them: it
 * records the device position against tasks, opens the document, non-delivery and delivery pages,
 * saves new customer coordinates and scans barcodes. The constructor fixes three switches from
 * system parameters. OnAppearing then loads the task through TasksService, decorates it and each
 * related task with totals, colors and checkbox state, and stores them in _relatedTasks with the
 * main task first. Each button handler picks its task set in one of two ways and then calls a
 * service or pushes the next page. Outside selective mode the set is the main task plus, when
 * CheckboxUpdateTaskThird is ticked, its related tasks; in selective mode it is the ticked rows of
 * _relatedTasks.
 */
#pragma warning disable 1591

namespace Ellevel.MTS.MobileApp.Forms {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    /// <summary>
    /// Only _allChecked, barcodeList and the constructor's switches carry over between loads; the
    /// rows are rebuilt from the service on each OnAppearing.
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Forms\\TaskDetailSecondPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class TaskDetailSecondPage : ContentPage {
        
        /// <summary>
        /// Identifies the main task. It is set once in the constructor and passed to Find, to the
        /// next pages and to the coordinate record.
        /// </summary>
        private long _workOrderId;
        
        private long _taskId;
        
        private Codes.Services.EntCoordinatesService _entCoordinatesService = new Codes.Services.EntCoordinatesService();
        
        private Codes.Services.VehicleTransactionLogService _vehicleTransactionLogService = new Codes.Services.VehicleTransactionLogService();
        
        private Codes.Services.WorkOrderService _workOrderService = new Codes.Services.WorkOrderService();
        
        private Codes.Services.SysParameterService _sysParameterService = new Codes.Services.SysParameterService();
        
        /// <summary>
        /// Created in the constructor and used by the three handlers that need the device position.
        /// </summary>
        private Codes.Services.GeoLocationService _geoLocationService;
        
        /// <summary>
        /// The main task as last loaded, replaced on every OnAppearing; until the first load
        /// finishes it is an empty model.
        /// </summary>
        private Codes.Models.TaskModel _taskModel = new Codes.Models.TaskModel();
        
        private Codes.Services.TasksService _service = new Codes.Services.TasksService();
        
        private Codes.Services.TaskDetailsService _taskDetailservice = new Codes.Services.TaskDetailsService();
        
        /// <summary>
        /// Every row shown in the list, with the main task first and then its related tasks. Each
        /// OnAppearing rebuilds it, and the selective-mode handlers pick their tasks from it.
        /// </summary>
        private System.Collections.Generic.List<Codes.Models.TaskModel> _relatedTasks = new System.Collections.Generic.List<Codes.Models.TaskModel>();
        
        /// <summary>
        /// Select-all state kept across reloads; OnAppearing copies it into every row's allChecked.
        /// </summary>
        private bool _allChecked;
        
        /// <summary>
        /// Parameter 004 as last read by OnAppearing. It is null before the first load, so row taps
        /// are not blocked until then.
        /// </summary>
        private Codes.Models.SysParameterModel prmModel;
        
        private ZXing.Net.Mobile.Forms.ZXingScannerPage scannerPage;
        
        /// <summary>
        /// These switches are read once in the constructor, so later changes to the system
        /// parameters do not reach a page that is already open.
        /// </summary>
        private bool prm_SecerekUrunTeslim;
        
        private bool prm_DokumanYuklemeZorunlu;
        
        private bool prmLokasyonKontrol;
        
        private bool prm_barcode_read;
        
        /// <summary>
        /// Outlives reloads. Each scan click appends entries here, and OnAppearing ticks every row
        /// whose RefNo matches an entry with IsRead set.
        /// </summary>
        private System.Collections.Generic.List<Codes.Models.ReadedBarcodesModel> barcodeList = new System.Collections.Generic.List<Codes.Models.ReadedBarcodesModel>();
        
        /// <summary>
        /// The same list object as the ListView source, set by OnAppearing and null until the first
        /// load completes.
        /// </summary>
        private System.Collections.Generic.List<Codes.Models.TaskModel> barcodeTasks;

        
#line 62 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.ToolbarItem ButtonUpdateCoordinates;
        
#line default

        
#line 67 "Forms\TaskDetailSecondPage.xaml"
        /// <summary>
        /// Shown together with ActivityIndicatorReachedTask while StackLayoutTaskDetail is hidden
        /// during location work; the handlers restore all three afterwards.
        /// </summary>
        private global::Xamarin.Forms.AbsoluteLayout AbsoluteLayoutActivityIndicatorr;
        
        
#line default

        
#line 72 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.ActivityIndicator ActivityIndicatorReachedTask;
        
        
#line default

        
#line 79 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.StackLayout StackLayoutTaskDetail;
        
        
#line default

        
#line 82 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Label LabelCoordinates;
        
        
#line default

        
#line 97 "Forms\TaskDetailSecondPage.xaml"
        /// <summary>
        /// Read only by SelecAllCheckBoxCHanged, which copies its state into _allChecked.
        /// </summary>
        private global::Ellevel.MTS.MobileApp.Codes.CustomControls.CustomCheckbox CheckboxUpdateTaskAll;
        
        
#line default

        
#line 104 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Label Orders;
        
        
#line default

        
#line 117 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.ListView ListViewProducts;
        
        
#line default

        
#line 131 "Forms\TaskDetailSecondPage.xaml"
        /// <summary>
        /// When ticked, the handlers outside selective mode also take the related tasks, and
        /// delivery then requires documents on every row.
        /// </summary>
        private global::Ellevel.MTS.MobileApp.Codes.CustomControls.CustomCheckbox CheckboxUpdateTaskThird;
        
        
#line default

        
#line 137 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.StackLayout ActionButtons;
        
        
#line default

        
#line 141 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Button ButtonBarcodeRead;
        
        
#line default

        
#line 146 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Button ButtonDocumentInstallation;
        
        
#line default

        
#line 151 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Button ButtonNonDeliverableTask;
        
        
#line default

        
#line 156 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Button ButtonReachedTask;
        
        
#line default

        
#line 161 "Forms\TaskDetailSecondPage.xaml"
        private global::Xamarin.Forms.Button ButtonTaskDelivery;
        
        
#line default
        
        /// <summary>
        /// InitializeComponent runs first because it fills the control fields that every later
        /// method touches.
        /// </summary>
        public TaskDetailSecondPage(long workorderId, long taskId) {
            InitializeComponent();
            _workOrderId = workorderId;
            _taskId = taskId;
            _geoLocationService = new Codes.Services.GeoLocationService();
            // A missing parameter reads as 0, and any nonzero value turns a switch on. OnAppearing
            // and the row handler test code 004 for exactly 1 instead, so a value of 2 enables
            // selective handling here without setting checkAndDeliver.
            prm_SecerekUrunTeslim = (Codes.Helpers.Settings.SystemParameters.Where(x => x.parametre_kod == "004").FirstOrDefault()?.parametre_deger ?? 0) != 0;
            prm_DokumanYuklemeZorunlu = (Codes.Helpers.Settings.SystemParameters.Where(x => x.parametre_kod == "005").FirstOrDefault()?.parametre_deger ?? 0) != 0;
            prm_barcode_read = (Codes.Helpers.Settings.SystemParameters.Where(x => x.parametre_kod == "006").FirstOrDefault()?.parametre_deger ?? 0) != 0;
        }
        
        /// <summary>
        /// Runs on every appearance, including the return from a pushed page, and also from
        /// LoadPage and the select-all handler. Each run refetches the task, rebuilds all rows and
        /// reapplies bindings. Any failure ends in the single alert shown by the catch.
        /// </summary>
        protected override async void OnAppearing() {
            try {
                _taskModel = await _service.Find(_workOrderId, _taskId);
                List<Codes.Models.TaskModel> relatedTasks = _taskModel.RelatedTasks;
                List<Codes.Models.TaskModel> allTasks = new List<Codes.Models.TaskModel>();
                _taskModel.RelatedTasksVisibility = _taskModel.RelatedTasks.Count > 0;
                _taskModel.RelatedTasksCount = _taskModel.RelatedTasks.Count;
                prmModel = Codes.Helpers.Settings.SystemParameters.Where(x => x.parametre_kod == "004").FirstOrDefault();
                // Totals are sums over the detail lines cast to int, so any fractional part of a
                // sum is dropped; for example, 3.75 becomes 3.
                _taskModel.ToplamMiktar = (int)_taskModel.TaskDetails.Select(x => x.Sip_miktar).Sum();
                _taskModel.TeslimMiktar = (int)_taskModel.TaskDetails.Select(x => x.Teslim_miktar).Sum();
                // Row color is white by default, the fixed hex tint when a not-delivered reason is
                // set, and light green when there is no reason and Status is above 0. A reason
                // outranks the status.
                Color backColor = Color.White;
                if (_taskModel.NotDeliveredReason_Id != 0L) {
                    backColor = Color.FromHex("#f7bcbc");
                }
                if (_taskModel.NotDeliveredReason_Id == 0L && _taskModel.Status > 0) {
                    backColor = Color.LightGreen;
                }
                _taskModel.BackColor = backColor;
                // checkAndDeliver, the checkbox width (26 against 1) and the detail button's
                // visibility all depend on parameter 004 being exactly 1.
                _taskModel.checkAndDeliver = prmModel != null && prmModel.parametre_deger == 1;
                _taskModel.selCheckBoxWidth = prmModel != null && prmModel.parametre_deger == 1 ? 26 : 1;
                _taskModel.checkUpdateTaskThird = !_taskModel.checkAndDeliver;
                _taskModel.detailButtonVisible = prmModel == null || prmModel.parametre_deger != 1;
                _taskModel.isDelivered = _taskModel.TeslimMiktar > 0;
                // Ticking is allowed only for a task still at Status 0 with nothing delivered.
                _taskModel.isCheckBoxEnable = !(_taskModel.Status != 0 || _taskModel.TeslimMiktar > 0);
                _taskModel.allChecked = _allChecked;
                // A read barcode matching RefNo ticks the row even when select-all is off.
                if (barcodeList.Where(x => x.IsRead && x.Barcode == _taskModel.RefNo).Any()) {
                    _taskModel.IsBarcodeRead = true;
                    _taskModel.allChecked = true;
                }
                allTasks.Add(_taskModel);
                // Related tasks get the same treatment. Unlike the main task, they also have
                // IsBarcodeRead reset to false when no read entry matches.
                foreach (Codes.Models.TaskModel task in relatedTasks) {
                    task.ToplamMiktar = (int)task.TaskDetails.Select(x => x.Sip_miktar).Sum();
                    task.TeslimMiktar = (int)task.TaskDetails.Select(x => x.Teslim_miktar).Sum();
                    backColor = Color.White;
                    if (task.NotDeliveredReason_Id != 0L) {
                        backColor = Color.FromHex("#f7bcbc");
                    }
                    if (task.NotDeliveredReason_Id == 0L && task.Status > 0) {
                        backColor = Color.LightGreen;
                    }
                    task.BackColor = backColor;
                    task.checkAndDeliver = prmModel != null && prmModel.parametre_deger == 1;
                    task.selCheckBoxWidth = prmModel != null && prmModel.parametre_deger == 1 ? 26 : 1;
                    task.checkUpdateTaskThird = !task.checkAndDeliver;
                    task.detailButtonVisible = prmModel == null || prmModel.parametre_deger != 1;
                    task.isDelivered = task.TeslimMiktar > 0;
                    task.isCheckBoxEnable = !(task.Status != 0 || task.TeslimMiktar > 0);
                    task.allChecked = _allChecked;
                    if (barcodeList.Where(x => x.IsRead && x.Barcode == task.RefNo).Any()) {
                        task.IsBarcodeRead = true;
                        task.allChecked = true;
                    } else {
                        task.IsBarcodeRead = false;
                    }
                    allTasks.Add(task);
                }
                // Because the main task is added first, selective handlers that filter
                // _relatedTasks can pick the main task too.
                _relatedTasks = allTasks;
                Orders.IsVisible = allTasks.Count != 0;
                // Action buttons are hidden only for Status 2 outside check-and-deliver mode. The
                // arrival button is disabled once Status is 1 or 2.
                ActionButtons.IsVisible = !(_taskModel.Status == 2 && !_taskModel.checkAndDeliver);
                ButtonReachedTask.IsEnabled = !(_taskModel.Status == 1 || _taskModel.Status == 2);
                ButtonBarcodeRead.IsVisible = prm_barcode_read;
                // && binds before ||, so coordinates count as present when either pair is fully
                // nonzero. Longitude 29 with Latitude 0 still counts when both delivery point
                // values are set. The label is shown either way; only the missing case swaps in
                // the red text.
                if (_taskModel.Longitude != 0 && _taskModel.Latitude != 0 || _taskModel.DeliveryPointLatitude != 0 && _taskModel.DeliveryPointLongitude != 0) {
                    LabelCoordinates.IsVisible = true;
                } else {
                    LabelCoordinates.Text = "Müşterinin koordinat bilgileri mevcut değildir.(Konumu güncellediyseniz dikkate almayınız.)";
                    LabelCoordinates.IsVisible = true;
                    LabelCoordinates.TextColor = Color.Red;
                }
                // Captions come from OperationType 0 or 1; any other value keeps the captions the
                // model already has.
                if (_taskModel.OperationType == 0) {
                    _taskModel.Label_ButtonTaskDelivery = "Teslimi Tamamla";
                    _taskModel.Label_ButtonNonDeliverableTask = "Sipariş Teslim Edilemedi";
                } else if (_taskModel.OperationType == 1) {
                    _taskModel.Label_ButtonTaskDelivery = "Toplamayı Tamamla";
                    _taskModel.Label_ButtonNonDeliverableTask = "Sipariş Toplanamadı";
                }
                // barcodeTasks gets the same list, so a scan click covers exactly the rows on
                // screen.
                ListViewProducts.ItemsSource = allTasks;
                barcodeTasks = allTasks;
                // The main task is the page's binding context, so page-level bindings read its
                // flags and captions; ApplyBindings pushes the new values.
                BindingContext = _taskModel;
                ApplyBindings();
            } catch (Exception) {
                await DisplayAlert("Uyarı!", "Hata oluştu.Lütfen tekrar deneyiniz!", "Tamam");
            }
        }
        
        /// <summary>
        /// Reruns the load from outside. OnAppearing is async void, so the returned task completes
        /// as soon as the reload starts, not when it finishes.
        /// </summary>
        public async Task LoadPage() {
            OnAppearing();
        }
        
        /// <summary>
        /// Pushes the work order's detail page with animation and keeps this page beneath it.
        /// </summary>
        public async void GoToWorkorderDetailPage() {
            await Navigation.PushAsync(new WorkOrderDetailSecondPage(_workOrderId), true);
        }
        
        /// <summary>
        /// A tap opens the SKU detail page unless parameter 004 is exactly 1, in which case rows
        /// are only ticked. Clearing SelectedItem afterwards fires this handler again with null,
        /// which the null check ends, and lets the same row be tapped again.
        /// </summary>
        private async void ListViewProducts_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            Codes.Models.TaskModel selectedTask = e.SelectedItem as Codes.Models.TaskModel;
            if (prmModel != null && prmModel.parametre_deger == 1) {
                return;
            }
            if (selectedTask != null) {
                await Navigation.PushAsync(new SkuDetailPage(_workOrderId, selectedTask.Id));
                ((ListView)sender).SelectedItem = null;
            }
        }
        
        private async void ButtonDocumentInstallation_Clicked(object sender, EventArgs e) {
            List<long> taskIds = new List<long>();
            // Parameter 004 is read afresh here, and any nonzero value takes the selective branch.
            Codes.Models.SysParameterModel selectiveParameter = Codes.Helpers.Settings.SystemParameters.Where(x => x.parametre_kod == "004").FirstOrDefault();
            int selectiveValue = selectiveParameter == null ? 0 : selectiveParameter.parametre_deger;
            taskIds.Add(_taskModel.Id);
            if (selectiveValue == 0) {
                if (CheckboxUpdateTaskThird.IsChecked) {
                    taskIds.AddRange(_taskModel.RelatedTasks.Select(rt => rt.Id));
                }
            } else {
                // Selective mode replaces the list and so drops the id added above, unless the
                // main row is itself ticked and undelivered. An empty selection stops with an
                // error.
                taskIds = _relatedTasks.Where(x => x.allChecked && !x.isDelivered).Select(x => x.Id).ToList();
                if (taskIds.Count == 0) {
                    await DisplayAlert("Hata!", "Döküman Yüklenecek Görevleri seçiniz", "Tamam");
                    return;
                }
            }
            await Navigation.PushAsync(new TaskDocumentsPage(taskIds));
        }
        
        /// <summary>
        /// Stores the select-all state and reloads. Every rebuilt row takes allChecked from
        /// _allChecked, except rows matched by a read barcode, which stay ticked.
        /// </summary>
        private async void SelecAllCheckBoxCHanged(object sender, EventArgs e) {
            _allChecked = CheckboxUpdateTaskAll.IsChecked;
            OnAppearing();
        }
        
        /// <summary>
        /// Outside selective mode every row, main task included, goes to the popup with no status
        /// filter. Selective mode takes ticked, undelivered, enabled rows and does nothing when
        /// there are none. The popup also receives this page.
        /// </summary>
        private async void ButtonNonDeliverableTask_Clicked(object sender, EventArgs e) {
            List<Codes.Models.TaskModel> tasks = null;
            if (prm_SecerekUrunTeslim) {
                tasks = _relatedTasks.Where(x => x.allChecked && !x.isDelivered && x.isCheckBoxEnable).ToList();
                if (tasks.Count == 0) {
                    return;
                }
            } else {
                tasks = _relatedTasks;
            }
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ReasonForNotBeingDelivered(this, _workOrderId, tasks), false);
        }
        
        /// <summary>
        /// Checks run in a fixed order: the document rule, then the task set, then the optional
        /// distance check. The delivery page opens only if all three pass.
        /// </summary>
        private async void ButtonTaskDelivery_Clicked(object sender, EventArgs e) {
            Codes.Models.WorkOrderModel workOrderModel = await _workOrderService.GetWorkOrder(_workOrderId);
            // Location checking uses parameter 002 for the work order's branch; a missing
            // parameter reads as 0, and only exactly 1 turns the check on.
            int locationCheck = Codes.Helpers.Settings.SystemParameters.Where(x => x.branch_id == workOrderModel.branch_id && x.parametre_kod == "002").FirstOrDefault()?.parametre_deger ?? 0;
            // With a ticked CheckboxUpdateTaskThird, every row needs a document, including the
            // main task and any Status 2 rows that the delivery set below leaves out. Otherwise
            // only the main task is checked.
            if (prm_DokumanYuklemeZorunlu) {
                if (CheckboxUpdateTaskThird.IsChecked) {
                    if (_relatedTasks.Any(x => x.ReqDocument_Count == 0)) {
                        await DisplayAlert("Uyarı!", "Sevk irsaliyesi yüklenmeyen görevler var.!", "Tamam");
                        return;
                    }
                } else if (_taskModel.ReqDocument_Count == 0) {
                    await DisplayAlert("Uyarı!", string.Format("{0} numaralı siparişe sevk irsaliyesi yükleyiniz!", _taskModel.No), "Tamam");
                    return;
                }
            }
            try {
                List<Codes.Models.TaskModel> tasks = new List<Codes.Models.TaskModel>();
                // Outside selective mode, related tasks with Status 2 are skipped. Selective mode
                // takes ticked, undelivered, enabled rows and returns silently when there are
                // none.
                if (!prm_SecerekUrunTeslim) {
                    tasks.Add(_taskModel);
                    if (CheckboxUpdateTaskThird.IsChecked) {
                        tasks.AddRange(_taskModel.RelatedTasks.Where(rt => rt.Status != 2));
                    }
                } else {
                    tasks.AddRange(_relatedTasks.Where(x => x.allChecked && !x.isDelivered && x.isCheckBoxEnable).ToList());
                    if (tasks.Count == 0) {
                        return;
                    }
                }
                if (locationCheck == 1) {
                    Codes.Helpers.CoordinateDistance distanceCalculator = new Codes.Helpers.CoordinateDistance();
                    // The radius comes from parameter 003 for the same branch; without that
                    // parameter the distance check is skipped.
                    Codes.Models.SysParameterModel prmLokasyonCap = Codes.Helpers.Settings.SystemParameters.Where(x => x.branch_id == workOrderModel.branch_id && x.parametre_kod == "003").FirstOrDefault();
                    if (prmLokasyonCap != null) {
                        Codes.Models.DevicePosition position = await _geoLocationService.GetLocationFromDevice();
                        bool hasError = false;
                        foreach (Codes.Models.TaskModel task in tasks) {
                            // Only the task's own Latitude and Longitude are checked here, not the
                            // delivery point pair that OnAppearing also accepts.
                            if (task.Latitude == 0 || task.Longitude == 0) {
                                await DisplayAlert("Hata!", "Seçilen Teslim Noktasında Koordinat bilgisi girilmemiş", "Tamam");
                                hasError = true;
                                break;
                            }
                            // Each point is passed longitude first. The result is multiplied by
                            // 1000 and compared with the radius, so a distance of 0.35 against a
                            // radius of 200 fails and reports 350 m and 150 m. The loop stops at
                            // the first failing task.
                            double distance = distanceCalculator.DistanceBetweenPlaces(Convert.ToDouble(position.Longitude), Convert.ToDouble(position.Latitude), Convert.ToDouble(task.Longitude), Convert.ToDouble(task.Latitude));
                            if (distance * 1000d > prmLokasyonCap.parametre_deger) {
                                await DisplayAlert("Hata!", string.Format("Bulunduğunuz Nokta Teslim Noktasına uzak (Mesafe:{0} m , Fark:{1} m ", Convert.ToInt32(distance * 1000d), Convert.ToInt32(distance * 1000d - prmLokasyonCap.parametre_deger)), "Tamam");
                                hasError = true;
                                break;
                            }
                        }
                        if (hasError) {
                            return;
                        }
                    }
                }
                await Navigation.PushAsync(new DeliveryInformationSecondPage(tasks, _workOrderId));
            } catch (Exception ex) {
                // Failures are shown to the user and reported to App Center Analytics with the
                // page and method names.
                await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen tekrar deneyiniz!", "Tamam");
                Dictionary<string, string> properties = new Dictionary<string, string>() {
                    { "Page", "TaskDetailSecondPage" },
                    { "Method", "ButtonTaskDelivery_Clicked" },
                    { "UserCode", "" },
                    { "CreatedAt", DateTime.Now.ToString() },
                    { "Message", ex.Message }
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("TaskDetailSecondPage", properties);
            }
        }
        
        /// <summary>
        /// Asks for confirmation, worded by whether coordinates exist under the same rule as
        /// OnAppearing. It then saves the device position as a new coordinate record for the task's
        /// target firm and address.
        /// </summary>
        private async void ButtonUpdateCoordinates_Clicked(object sender, EventArgs e) {
            bool confirmed = false;
            if (_taskModel.Longitude != 0 && _taskModel.Latitude != 0 || _taskModel.DeliveryPointLatitude != 0 && _taskModel.DeliveryPointLongitude != 0) {
                confirmed = await DisplayAlert("", "Müşterinin koordinatları mevcuttur.Güncellemek istediğinizden emin misiniz?", "Evet", "Hayır");
            } else {
                confirmed = await DisplayAlert("", "Güncellemek istediğinizden emin misiniz?", "Evet", "Hayır");
            }
            if (confirmed) {
                ActivityIndicatorReachedTask.IsVisible = true;
                AbsoluteLayoutActivityIndicatorr.IsVisible = true;
                StackLayoutTaskDetail.IsVisible = false;
                try {
                    Codes.Models.DevicePosition position = await _geoLocationService.GetLocationFromDevice();
                    if (position != null) {
                        Codes.Models.EntCoordinateModel coordinate = new Codes.Models.EntCoordinateModel() {
                            CompanyCode = _taskModel.CompanyCode,
                            FirmCode = _taskModel.TargetFirmCode,
                            AddressCode = _taskModel.TargetAddressCode,
                            Longitude = position.Longitude,
                            Latitude = position.Latitude,
                            Status = 0
                        };
                        coordinate.CreatedAt = default(DateTime);
                        coordinate.CreatedBy = App.LoggedInUser.Id;
                        coordinate.TaskId = _taskId;
                        // A non-null result from Create counts as success. The page then removes
                        // itself and pushes a fresh instance, so the stack holds a single copy
                        // that loads the new data.
                        if (await _entCoordinatesService.Create(coordinate) != null) {
                            await DisplayAlert("Uyarı!", "Koordinat başarılı bir şekilde güncellendi", "Tamam");
                            Navigation.RemovePage(this);
                            await Navigation.PushAsync(new TaskDetailSecondPage(_workOrderId, _taskId));
                        } else {
                            await DisplayAlert("Uyarı!", "Koordinat bilgisi güncellenemedi", "Tamam");
                        }
                    } else {
                        await DisplayAlert("Uyarı!", "Koordinat bilgisi alınamadı", "Tamam");
                    }
                } catch (Exception ex) {
                    await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen tekrar deneyiniz!", "Tamam");
                    Dictionary<string, string> properties = new Dictionary<string, string>() {
                        { "Page", "TaskDetailSecondPage" },
                        { "Method", "ButtonUpdateCoordinates_Clicked" },
                        { "UserCode", "" },
                        { "CreatedAt", DateTime.Now.ToString() },
                        { "Message", ex.Message }
                    };
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("TaskDetailSecondPage", properties);
                }
                // Restored after both success and failure because the catch does not rethrow; on
                // success this page has already left the stack.
                ActivityIndicatorReachedTask.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutTaskDetail.IsVisible = true;
            }
        }
        
        /// <summary>
        /// For each task returned by All, writes a vehicle transaction log with MovementType 2 and
        /// then saves the task with Status 1. On reload, Status 1 disables this button and turns
        /// the row light green when no not-delivered reason is set.
        /// </summary>
        private async void ButtonReachedTask_Clicked(object sender, EventArgs e) {
            ActivityIndicatorReachedTask.IsVisible = true;
            AbsoluteLayoutActivityIndicatorr.IsVisible = true;
            StackLayoutTaskDetail.IsVisible = false;
            try {
                Codes.Models.DevicePosition position = await _geoLocationService.GetLocationFromDevice();
                List<long> taskIds = new List<long>();
                // Outside selective mode, related tasks with Status 2 are skipped. Unlike
                // delivery, the selective set here does not require isCheckBoxEnable.
                if (!prm_SecerekUrunTeslim) {
                    taskIds.Add(_taskModel.Id);
                    if (CheckboxUpdateTaskThird.IsChecked) {
                        taskIds.AddRange(_taskModel.RelatedTasks.Where(rt => rt.Status != 2).Select(x => x.Id).ToList());
                    }
                } else {
                    // In selective mode only ticked, undelivered rows, the main task's included, are
                    // taken.
                    taskIds.AddRange(_relatedTasks.Where(x => x.allChecked && !x.isDelivered).Select(x => x.Id).ToList());
                }
                // Tasks are refetched by id, so the status update works on the fetched copies
                // rather than on the list rows; the fetch runs even when no position was obtained.
                IList<Codes.Models.TaskModel> tasks = await _service.All(taskIds);
                if (position != null) {
                    foreach (Codes.Models.TaskModel task in tasks) {
                        Codes.Models.VehicleTransactionLogModel log = new Codes.Models.VehicleTransactionLogModel();
                        log.MovementType = Convert.ToDecimal(2);
                        log.Longitude = position.Longitude;
                        log.Latitude = position.Latitude;
                        log.Vehicle_Id = App.LoggedInUser.SelectedVehicle_Id;
                        log.User_Id = App.LoggedInUser.Id;
                        log.WorkOrder_Id = _workOrderId;
                        log.Task_Id = task.Id;
                        // Each log is written before its task's status update. A failure part way
                        // through leaves the earlier tasks already updated and goes to the catch.
                        await _vehicleTransactionLogService.Create(log);
                        task.Status = 1;
                        await _service.Update(task.WorkOrder_Id, task.Id, task);
                    }
                }
                ActivityIndicatorReachedTask.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutTaskDetail.IsVisible = true;
                // Without a position nothing is written, so the button stays enabled for a retry.
                // With no row taken nothing is written or said, as with the other buttons.
                if (position == null) {
                    await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen tekrar deneyiniz!", "Tamam");
                } else if (tasks.Count > 0) {
                    await DisplayAlert("Uyarı!", "Konumunuz güncellendi!", "Tamam");
                    ButtonReachedTask.IsEnabled = false;
                }
            } catch (Exception ex) {
                await DisplayAlert("Uyarı!", "Konum bilgilerinize ulaşılamıyor.Lütfen tekrar deneyiniz!", "Tamam");
                ActivityIndicatorReachedTask.IsVisible = false;
                AbsoluteLayoutActivityIndicatorr.IsVisible = false;
                StackLayoutTaskDetail.IsVisible = true;
                Dictionary<string, string> properties = new Dictionary<string, string>() {
                    { "Page", "TaskDetailSecondPage" },
                    { "Method", "ButtonReachedTask_Clicked" },
                    { "UserCode", "" },
                    { "CreatedAt", DateTime.Now.ToString() },
                    { "Message", ex.Message }
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("TaskDetailSecondPage", properties);
            }
        }
        
        /// <summary>
        /// Every click appends one unread entry per shown row, so repeat clicks add duplicates;
        /// because OnAppearing matches with Any, a duplicate changes nothing once one copy is read.
        /// barcodeTasks is filled by OnAppearing, so this relies on a completed load.
        /// </summary>
        private async void ButtonBarcodeRead_Clicked(object sender, EventArgs e) {
            foreach (Codes.Models.TaskModel task in barcodeTasks) {
                barcodeList.Add(new Codes.Models.ReadedBarcodesModel() { Barcode = task.RefNo, IsRead = false });
            }
            // barcodeList is passed by ref, so the scan page works on this page's own list, which
            // OnAppearing reads when the page shows again.
            BarcodeScanPage scanPage = new BarcodeScanPage(ref barcodeList);
            await Navigation.PushAsync(scanPage);
        }
        
        /// <summary>
        /// Loads the page layout from XAML and fills each control field by its XAML name.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification="Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TaskDetailSecondPage));
            ButtonUpdateCoordinates = this.FindByName<ToolbarItem>("ButtonUpdateCoordinates");
            AbsoluteLayoutActivityIndicatorr = this.FindByName<AbsoluteLayout>("AbsoluteLayoutActivityIndicatorr");
            ActivityIndicatorReachedTask = this.FindByName<ActivityIndicator>("ActivityIndicatorReachedTask");
            StackLayoutTaskDetail = this.FindByName<StackLayout>("StackLayoutTaskDetail");
            LabelCoordinates = this.FindByName<Label>("LabelCoordinates");
            CheckboxUpdateTaskAll = this.FindByName<Codes.CustomControls.CustomCheckbox>("CheckboxUpdateTaskAll");
            Orders = this.FindByName<Label>("Orders");
            ListViewProducts = this.FindByName<ListView>("ListViewProducts");
            CheckboxUpdateTaskThird = this.FindByName<Codes.CustomControls.CustomCheckbox>("CheckboxUpdateTaskThird");
            ActionButtons = this.FindByName<StackLayout>("ActionButtons");
            ButtonBarcodeRead = this.FindByName<Button>("ButtonBarcodeRead");
            ButtonDocumentInstallation = this.FindByName<Button>("ButtonDocumentInstallation");
            ButtonNonDeliverableTask = this.FindByName<Button>("ButtonNonDeliverableTask");
            ButtonReachedTask = this.FindByName<Button>("ButtonReachedTask");
            ButtonTaskDelivery = this.FindByName<Button>("ButtonTaskDelivery");
        }
    }
}

#pragma warning restore 1591
