using Ellevel.Localization.Resources;
using Ellevel.MTS.MobileApp.DAL.TemporaryTables;
using Ellevel.MTS.MobileApp.Library.EllevelOSB;
using Ellevel.MTS.MobileApp.Library.WebServices;
using Ellevel.MTS.MobileApp.POCO;
using Ellevel.MTS.MobileApp.POCO.Errors;
using Ellevel.MTS.MobileApp.Settings;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderDetailSecondPage : ContentPage
    {
        WorkOrders workOrders;
        List<WorkOrderTasks> workOrderTasks;
        bool workOrderComplition = false;
        public WorkOrderDetailSecondPage(WorkOrders workOrders)
        {
            // InitializeComponent creates every named control, so it must run before any line
            // below touches them.
            InitializeComponent();
            // This title replaces the one set inside InitializeComponent.
            Title = Localization.Resources.Localizations.RP_WO_Details;
            NavigationPage.SetHasBackButton(this, false);
            this.workOrders = workOrders;
            GetData();
        }
        /// <summary>
        /// Tasks are read once in the constructor, so later button handlers work on this snapshot
        /// and not on fresh data.
        /// </summary>
        void GetData() => workOrderTasks = DALWorkOrderTasks.GetSelectedwWorkOrderTasks(workOrders.Id);
        protected override void OnAppearing()
        {
            StackLayoutWorkOrderDetail.IsVisible = true;
            // The header colour and status binding are applied again each time the page appears,
            // so a status changed while the page was hidden shows up here.
            WorkOrderHeaderGrid.BackgroundColor = workOrders.LabelColor;
            LabelWorkOrderStatus.BindingContext = workOrders;
        }
        /// <summary>
        /// Returning true swallows the hardware back button, so the driver can leave only through
        /// the actions that pop the page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;  // Back buttona basma kapatıldı.

        // Sefere Başla İçin
        private async void ButtonRoute_Clicked(object sender, EventArgs e)
        {
            // The login runs off the UI thread. If it fails, the handler ends with no message to
            // the user.
            var syncResult = await Task.Run(() => SyncSettings.SetOSBLogin());
            if (syncResult) // Eş işlemli yapıldı.
            {
                var answer = await DisplayAlert(Alerts.A_Attention, Localizations.Q_Route_Start_Point, Localizations.A_Ok, Localizations.A_Cancel); // Sefer başlamak istiyor musunuz?
                                                                                                                                                      // evet
                if (answer == true)
                {
                    switch (workOrders.WorkOrderStatus)
                    {
                        case Library.Enums.WorkOrderStatus.Created: // İş emri henüz başlamamış ise
                            {
                                ActivityIndicatorBeginWorkOrder.IsVisible = true;
                                // The back office call runs off the UI thread. Local state changes
                                // only when it reports success.
                                var result = await Task.Run(() => SetBatteryStartTrip()); // OSB'ye bilgiyi gönder.
                                if (result.isSuccess)
                                {
                                    // The status is changed in place on the work order object
                                    // passed to this page, before it is saved locally.
                                    workOrders.WorkOrderStatus = Library.Enums.WorkOrderStatus.Started;
                                    ButtonBeginWorkOrder.IsVisible = false;
                                    ButtonCancelWorkOrder.IsVisible = false;
                                    LabelWorkOrderTasks.IsVisible = true;
                                    // The order of steps is fixed. The order is saved, then the
                                    // route flag is set, then the selected order is refreshed, and
                                    // only then is the page popped.
                                    await DALWorkOrder.UpdateWorkOrder(workOrders);
                                    await DALUserSetting.UpdateRouteStatus("Route_Started", true); // Sefer başlatıldı. C# bool -> dart int (bool) 1
                                    await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                                    await Navigation.PopAsync();
                                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                }
                                else
                                {
                                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                    await DisplayAlert(Localization.Resources.Errors.E_Attention, result.errorMessage, Localizations.A_Ok);
                                }
                            }
                            break;
                        default: // İş emri başlatılmış, sefer başlatılmış ise
                            {
                                // For an order that is already started, confirming only returns to
                                // the previous page, with no back office call.
                                await Navigation.PopAsync();
                                ActivityIndicatorBeginWorkOrder.IsVisible = false;
                            }
                            break;
                    }

                }
                else
                {
                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                }

            }
        }
        // Süre tutucu açma
        private async void ButtonTimeOut_Clicked(object sender, EventArgs e)
        {
            // Only the first detail row for the order's detail number is used.
            var getfWorkordersDetail = await Task.Run(() => DALWorkOrderDetail.GetWorkOrderDetail(workOrders.WorkOrderDetailNumber));
            if (getfWorkordersDetail != null && getfWorkordersDetail.Count > 0)
            {
                var workorderDetailItem = getfWorkordersDetail[0];
                TimeSpan start;
                // An unparsable start hour ends the handler silently, and the buttons stay as they
                // were.
                if (!TimeSpan.TryParse(workorderDetailItem.WorkOrderPositionStartingHour, out start))
                    return;
                var end = DateTime.Now.TimeOfDay;
                // The start hour gets a day part of 0 or 1 before it is subtracted from the
                // current time of day, and its seconds are dropped. The day part is 0 only when
                // the break began after 12 o'clock and the current hour is before 12.
                if (start.Hours > 12 && end.Hours < 12)
                    start = new TimeSpan(0, start.Hours, start.Minutes);
                else
                    start = new TimeSpan(1, start.Hours, start.Minutes);


                var calculatedTime = end - start;
                // Clearing DelayID detaches any delay reason from the detail when the break is
                // closed.
                workorderDetailItem.DelayID = null;
                // The ending hour is stored as the raw TimeOfDay string, which includes fractional
                // seconds.
                workorderDetailItem.WorkOrderPositionEndingHour = DateTime.Now.TimeOfDay.ToString();
                // The "hh\:mm\:ss" format writes only hours, minutes and seconds, so any day part
                // of the difference does not appear in the stored text.
                workorderDetailItem.Time_Out = calculatedTime.ToString("hh\\:mm\\:ss");
                // A result of zero rows means nothing was saved. The buttons are swapped only when
                // at least one row changed.
                int daff = await DALWorkOrderDetail.UpdateWorkOrderDetail(workorderDetailItem);
                if (daff > 0)
                {
                    ButtonTimeOut.IsVisible = false;
                    ButtonCloseTimeOut.IsVisible = true;
                    ButtonTimeOut.BackgroundColor = Color.Black;
                    // The result of this reload is not used.
                    await DALWorkOrderDetail.GetWorkOrderDetail(workOrders.WorkOrderDetailNumber);
                    await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                }
                else
                {
                    // ERROR
                    await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_TimeOutCouldntClosed, Localizations.A_Ok);
                }
            }
        }
        // Süre tutucu kapama
        private async void ButtonCloseTimeOut_Clicked(object sender, EventArgs e)
        {
            // Closing a break reads the same first detail row as opening it.
            var getfWorkordersDetail = await Task.Run(() => DALWorkOrderDetail.GetWorkOrderDetail(workOrders.WorkOrderDetailNumber));
            if (getfWorkordersDetail != null && getfWorkordersDetail.Count > 0)
            {
                var workorderDetailItem = getfWorkordersDetail[0];
                TimeSpan start;
                if (!TimeSpan.TryParse(workorderDetailItem.WorkOrderPositionStartingHour, out start))
                    return;
                var end = DateTime.Now.TimeOfDay;
                // The day-offset rule here is the same as in ButtonTimeOut_Clicked, and both
                // handlers must change together.
                if (start.Hours > 12 && end.Hours < 12)
                    start = new TimeSpan(0, start.Hours, start.Minutes);
                else
                    start = new TimeSpan(1, start.Hours, start.Minutes);
                var calculatedTime = end - start;
                workorderDetailItem.DelayID = null;
                // When the break is closed, the ending hour field gets the computed difference,
                // not the current time of day as in ButtonTimeOut_Clicked.
                workorderDetailItem.WorkOrderPositionEndingHour = calculatedTime.ToString();
                workorderDetailItem.Time_Out = calculatedTime.ToString("hh\\:mm\\:ss");
                int daff = await DALWorkOrderDetail.UpdateWorkOrderDetail(workorderDetailItem);
                if (daff > 0)
                {
                    ButtonCloseTimeOut.IsVisible = false;
                    ButtonTimeOut.IsVisible = true;
                    // The gray and black colours of the break button mark whether a break is
                    // closed or open.
                    ButtonTimeOut.BackgroundColor = Color.Gray;
                    await DALWorkOrderDetail.GetWorkOrderDetail(workOrders.WorkOrderDetailNumber);
                    await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                }
                else
                {
                    // ERROR
                    await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_TimeOutCouldntAbort, Localizations.A_Ok);
                }
            }
        }
        // İş emrini iptal etme 
        private async void ButtonWorkOrderCancel_Clicked(object sender, EventArgs e)
        {
            // Cancelling only opens the problem page modally. Any status change happens there.
            var answer = await DisplayAlert(Localization.Resources.Alerts.A_Attention, Localization.Resources.Alerts.A_IsThereAnyProblemInWO, Localizations.A_Yes, Localizations.A_Cancel);
            if (answer == true)
                await Navigation.PushModalAsync(new WorkOrderProblemPage(workOrders));
        }
        //// İş emrini patlatma prosedürü -> Sefer başlat 2. dialog | sefer başlat iptal edilirse -> iş emri başlat butonu
        #region Nihai - Doğru
        private async void ButtonWorkOrderBegin_Clicked(object sender, EventArgs e)
        {
            var syncResult = await Task.Run(() => SyncSettings.SetOSBLogin());
            if (syncResult) // Eş işlemli yapıldı.
            {
                // An order with no route points cannot be started. The check runs before the user
                // is asked anything.
                var resultCheck = await DALWorkOrderRoutePoints.CheckIsRouteThere(workOrders.Id);
                if (resultCheck == false)
                {
                    await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_RouteNotDefinedForWorkorder, Localizations.A_Ok);
                    return;
                }
                var answer = await DisplayAlert(Localization.Resources.Alerts.A_Attention, Localizations.Q_Workorder_Start_Point, Localizations.A_Ok, Localizations.A_Cancel); // İş Emrine Başlamak istiyor musunuz?
                // The switch runs whether or not the user confirmed, so each case has to check the
                // answer itself.
                switch (workOrders.WorkOrderStatus)
                {
                    case Library.Enums.WorkOrderStatus.Started: // İş emri başlatılmış ise
                        {
                            // The indicator is shown before the answer is checked.
                            ActivityIndicatorBeginWorkOrder.IsVisible = true;
                            if (answer == true)
                            {
                                var result = await Task.Run(() => SetBatteryStartWorkOrder());
                                if (result.isSuccess)
                                {
                                    // Starting the order moves a Started order to Shipping.
                                    workOrders.WorkOrderStatus = Library.Enums.WorkOrderStatus.Shipping;
                                    ButtonBeginWorkOrder.IsVisible = false;
                                    ButtonCancelWorkOrder.IsVisible = false;
                                    LabelWorkOrderTasks.IsVisible = true;
                                    await DALWorkOrder.UpdateWorkOrder(workOrders);
                                    #region İş emri başlatılma saatleri güncelleniyor.
                                    // With no tasks nothing is stamped, and the status change
                                    // above is already saved.
                                    if (workOrderTasks.Count > 0)
                                    {
                                        // Tasks are grouped by position id, so each position
                                        // detail is stamped once even when several tasks share it.
                                        var GroupWorkorderPosition = workOrderTasks.GroupBy(x => x.WorkOrderPositionID).ToList();
                                        try
                                        {
                                            foreach (var item in GroupWorkorderPosition)
                                            {
                                                // Group keys are distinct position ids, so each one
                                                // is looked up on its own.
                                                var SecondWorkorderId = item.Key; // tekrarlamayan id'ler 2'serli gelir o sebeple [0] ile bakmaya gerek kalmıyor
                                                var firstdetail = await Task.Run(() => DALWorkOrderDetail.GetWorkOrderDetail(SecondWorkorderId));
                                                if (firstdetail != null && firstdetail.Count > 0)
                                                {
                                                    var Changedetail = firstdetail[0];
                                                    // The 24-hour "HH:mm:ss" text is what
                                                    // TimeSpan.TryParse reads back in the break and
                                                    // completion handlers, so the format must stay
                                                    // parseable as a TimeSpan.
                                                    Changedetail.WorkOrderPositionStartingHour = DateTime.Now.ToString("HH:mm:ss");
                                                    int diff = await DALWorkOrderDetail.UpdateWorkOrderDetail(Changedetail);
                                                    if (diff > 0)
                                                    {
                                                        await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                                                        // The next position is processed only after a
                                                        // successful local update. A failed one shows an
                                                        // alert and the loop still moves on.
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // Uyarı - Hata
                                                        await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                                    }
                                                }
                                                else
                                                {
                                                    await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                                        Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception stops the stamping of the remaining
                                            // positions, but the page is still popped below.
                                            await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                                        Localization.Resources.Errors.E_DataFromDBCouldntBePulled + ex.ToString(), Localizations.A_Ok);
                                        }
                                    }
                                    #endregion
                                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    await DisplayAlert(Localization.Resources.Errors.E_Attention, result.errorMessage, Localizations.A_Ok);
                                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                }
                            }
                        }
                        break;
                    // This branch covers every status except Started, including Created. In that
                    // case the order start and the route start are sent together.
                    default: // İş emri Aç, sefer başlat kapalı ise | İş emri kapalı sefer kapalı ise
                        {
                            if (answer == true)
                            {
                                // A second confirmation is asked for starting the route. Declining
                                // it hides the indicator and leaves the order untouched.
                                answer = await DisplayAlert(Localization.Resources.Alerts.A_Attention, Localizations.Q_Route_Start_SecondPoint, Localizations.A_Ok, Localizations.A_Cancel); // Sefer başlamak istiyor musunuz?
                                if (answer == true)
                                {
                                    ActivityIndicatorBeginWorkOrder.IsVisible = true;
                                    // One combined call starts both the order and the route, so
                                    // the status jumps straight to Shipping.
                                    var result = await Task.Run(() => SetBatteryStartWorkOrderAndRouteStart());
                                    if (result.isSuccess == true)
                                    {
                                        workOrders.WorkOrderStatus = Library.Enums.WorkOrderStatus.Shipping;
                                        ButtonBeginWorkOrder.IsVisible = false;
                                        ButtonCancelWorkOrder.IsVisible = false;
                                        LabelWorkOrderTasks.IsVisible = true;
                                        await DALWorkOrder.UpdateWorkOrder(workOrders);
                                        #region İş emri başlatılma saatleri güncelleniyor.
                                        if (workOrderTasks.Count > 0)
                                        {
                                            var GroupWorkorderPosition = workOrderTasks.GroupBy(x => x.WorkOrderPositionID).ToList();
                                            try
                                            {
                                                foreach (var item in GroupWorkorderPosition)
                                                {
                                                    var SecondWorkorderId = item.Key; // tekrarlamayan id'ler 2'serli gelir o sebeple [0] ile bakmaya gerek kalmıyor
                                                    var firstdetail = await Task.Run(() => DALWorkOrderDetail.GetWorkOrderDetail(SecondWorkorderId));
                                                    if (firstdetail != null && firstdetail.Count > 0)
                                                    {
                                                        var Changedetail = firstdetail[0];
                                                        Changedetail.WorkOrderPositionStartingHour = DateTime.Now.ToString("HH:mm:ss");
                                                        int diff = await DALWorkOrderDetail.UpdateWorkOrderDetail(Changedetail);
                                                        if (diff > 0)
                                                        {
                                                            await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // Uyarı - Hata
                                                            await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                                            Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                                            Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                            }
                                        }
                                        #endregion
                                        ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                        await Navigation.PopAsync();
                                    }
                                    else
                                    {
                                        await DisplayAlert(Localization.Resources.Errors.E_Attention, result.errorMessage, Localizations.A_Ok);
                                        ActivityIndicatorBeginWorkOrder.IsVisible = false;
                                    }
                                }
                                else
                                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        // İş emrini tamamlama
        private async void ButtonWorkOrderComplete_Clicked(object sender, EventArgs e)
        {
            var syncResult = await Task.Run(() => SyncSettings.SetOSBLogin());
            if (syncResult) // Eş işlemli yapıldı.
            {
                // Completion first needs the back office to accept the end, and only then changes
                // local data.
                var result = await Task.Run(() => SetBatteryEndWorkOrder());

                if (result.isSuccess)
                {
                    // Completed hides the complete and cancel buttons and the tasks label.
                    workOrders.WorkOrderStatus = Library.Enums.WorkOrderStatus.Completed;
                    ButtonCompleteWorkOrder.IsVisible = false;
                    ButtonCancelWorkOrder.IsVisible = false;
                    LabelWorkOrderTasks.IsVisible = false;
                    await DALWorkOrder.UpdateWorkOrder(workOrders);
                    #region İş emri bitiş saatleri güncelleniyor.
                    if (workOrderTasks.Count > 0)
                    {
                        var GroupWorkorderPosition = workOrderTasks.GroupBy(x => x.WorkOrderPositionID).ToList();
                        try
                        {
                            foreach (var item in GroupWorkorderPosition)
                            {
                                var SecondWorkorderId = item.Key; // tekrarlamayan id'ler 2'serli gelir o sebeple [0] ile bakmaya gerek kalmıyor
                                var firstdetail = await Task.Run(() => DALWorkOrderDetail.GetWorkOrderDetail(SecondWorkorderId));

                                if (firstdetail != null && firstdetail.Count > 0)
                                {
                                    var Changedetail = firstdetail[0];
                                    var workorderDetailItem = Changedetail;
                                    TimeSpan start;
                                    // If the stored start hour does not parse, this return leaves
                                    // the whole handler. The remaining positions are not updated,
                                    // the selected order is not refreshed, workOrderComplition
                                    // stays false and the page is not popped, even though the
                                    // completed status is already saved.
                                    if (!TimeSpan.TryParse(workorderDetailItem.WorkOrderPositionStartingHour, out start))
                                        return;
                                    var end = DateTime.Now;
                                    // This hour difference and the adjusted start are computed,
                                    // but only the ending hour and DelayID below are written back.
                                    var diff = end.Hour - start.Hours;
                                    if (diff < 0)
                                    {
                                        if (start.Hours > end.Hour)
                                        {
                                            start = new TimeSpan(0, start.Hours, start.Minutes);
                                        }
                                        else if (start.Hours < end.Hour)
                                        {
                                            start = new TimeSpan(1, start.Hours, start.Minutes);
                                        }
                                    }
                                    else
                                    {
                                        start = new TimeSpan(1, start.Hours, start.Minutes);
                                    }
                                    var calculatedTime = diff;
                                    // The ending hour uses the same 24-hour text format as the
                                    // starting hour.
                                    Changedetail.WorkOrderPositionEndingHour = DateTime.Now.ToString("HH:mm:ss");
                                    Changedetail.DelayID = null;
                                    int dai = await DALWorkOrderDetail.UpdateWorkOrderDetail(Changedetail);
                                    if (dai > 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // Uyarı - Hata
                                        await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                    }
                                }
                                else
                                {
                                    await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                        Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                                }
                            }
                            // Here the refresh runs once after all positions, while the begin
                            // handlers refresh after every successful position update.
                            await DALWorkOrders.UpdateSelectedWorkOrderData(); // Seçili olan iş emrinin datası yenilenir.
                        }
                        catch
                        {
                            await DisplayAlert(Localization.Resources.Errors.E_Attention, Localization.Resources.Errors.E_WorkorderDetailNotFound +
                                        Localization.Resources.Errors.E_DataFromDBCouldntBePulled, Localizations.A_Ok);
                        }
                    }
                    #endregion
                    // This flag is set only after the back office accepted the end and the local
                    // status was saved.
                    workOrderComplition = true;
                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(Localization.Resources.Errors.E_Attention, result.errorMessage, Localizations.A_Ok);
                    ActivityIndicatorBeginWorkOrder.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Selecting a task does nothing on this page.
        /// </summary>
        private void ListViewTasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// The whole layout is built in code. Every control a handler uses is assigned to a named
        /// field here.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "İş Emri Detayları";
            NavigationPage.SetHasBackButton(this, false);

            // Bekleme göstergesi
            ActivityIndicatorBeginWorkOrder = new ActivityIndicator
            {
                IsVisible = false,
                Color = Color.White,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30
            };
            var waitLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Lütfen bekleyin...",
                VerticalOptions = LayoutOptions.Center
            };
            var waitPanel = new StackLayout
            {
                Padding = new Thickness(6),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.9,
                Children = { ActivityIndicatorBeginWorkOrder, waitLabel }
            };
            AbsoluteLayout.SetLayoutBounds(waitPanel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(waitPanel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayoutActivityIndicatorr = new AbsoluteLayout
            {
                BackgroundColor = Color.Gray,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { waitPanel }
            };

            // Başlık alanı
            WorkOrderHeaderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            WorkOrderHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, "LabelColor");

            var workOrderNoTitlePanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "İş emri No",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start
                    }
                }
            };
            Grid.SetRow(workOrderNoTitlePanel, 0);
            WorkOrderHeaderGrid.Children.Add(workOrderNoTitlePanel);

            var workOrderNoLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            workOrderNoLabel.SetBinding(Label.TextProperty, "Id");
            var workOrderNoPanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { workOrderNoLabel }
            };
            Grid.SetRow(workOrderNoPanel, 1);
            WorkOrderHeaderGrid.Children.Add(workOrderNoPanel);

            var routeButton = new Button
            {
                Text = "Rota",
                TextColor = Color.White,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.DodgerBlue,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            routeButton.Clicked += ButtonRoute_Clicked;
            var routePanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { routeButton }
            };
            Grid.SetColumn(routePanel, 1);
            Grid.SetRowSpan(routePanel, 2);
            WorkOrderHeaderGrid.Children.Add(routePanel);

            ButtonTimeOut = new Button
            {
                Text = "Ara Ver",
                TextColor = Color.White,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonTimeOut.Clicked += ButtonTimeOut_Clicked;
            ButtonCloseTimeOut = new Button
            {
                Text = "Ara Bitir",
                TextColor = Color.White,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCloseTimeOut.Clicked += ButtonCloseTimeOut_Clicked;
            ButtonCancelWorkOrder = new Button
            {
                Text = "İptal",
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                TextColor = Color.White,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCancelWorkOrder.SetBinding(Button.CommandParameterProperty, "Id");
            ButtonCancelWorkOrder.Clicked += ButtonWorkOrderCancel_Clicked;
            var actionPanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { ButtonTimeOut, ButtonCloseTimeOut, ButtonCancelWorkOrder }
            };
            Grid.SetColumn(actionPanel, 2);
            Grid.SetRowSpan(actionPanel, 2);
            WorkOrderHeaderGrid.Children.Add(actionPanel);

            // Detay alanı
            var detailGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            LabelWorkOrderStatus = new Label
            {
                TextColor = Color.FromHex("#B71C1C"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            LabelWorkOrderStatus.SetBinding(Label.TextProperty, "WorkOrderStatus");
            var statusPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "Durum",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    LabelWorkOrderStatus
                }
            };

            var operationTypeLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            operationTypeLabel.SetBinding(Label.TextProperty, "Label_OperationType");
            var operationTypePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { operationTypeLabel }
            };

            var noteLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            noteLabel.SetBinding(Label.TextProperty, "Note");
            var notePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "Not",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    noteLabel
                }
            };

            var statusRow = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { statusPanel, operationTypePanel, notePanel }
            };
            Grid.SetRow(statusRow, 0);
            Grid.SetColumnSpan(statusRow, 3);
            detailGrid.Children.Add(statusRow);

            var totalWeightLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalWeightLabel.SetBinding(Label.TextProperty, "TotalWeight");
            var totalWeightPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Ağırlık",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalWeightLabel
                }
            };

            var totalVolumetricWeightLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            totalVolumetricWeightLabel.SetBinding(Label.TextProperty, "TotalVolumetricWeight");
            var totalVolumetricWeightPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Desi",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalVolumetricWeightLabel
                }
            };

            var totalPackagesLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalPackagesLabel.SetBinding(Label.TextProperty, "TotalNumberOfPackages");
            var totalPackagesPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Paket",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalPackagesLabel
                }
            };

            var totalsRow = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { totalWeightPanel, totalVolumetricWeightPanel, totalPackagesPanel }
            };
            Grid.SetRow(totalsRow, 1);
            Grid.SetColumn(totalsRow, 0);
            Grid.SetColumnSpan(totalsRow, 3);
            detailGrid.Children.Add(totalsRow);

            ButtonCompleteWorkOrder = new Button
            {
                Text = "İş Emrini Tamamla",
                Padding = new Thickness(5, 1, 5, 1),
                IsVisible = false,
                TextColor = Color.White,
                BorderRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCompleteWorkOrder.Clicked += ButtonWorkOrderComplete_Clicked;
            ButtonBeginWorkOrder = new Button
            {
                Text = "iş Emrine Başla",
                Padding = new Thickness(5, 1, 5, 1),
                IsVisible = false,
                TextColor = Color.White,
                BorderRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonBeginWorkOrder.Clicked += ButtonWorkOrderBegin_Clicked;
            LabelWorkOrderTasks = new Label
            {
                Text = "İş Emri Görevleri",
                IsVisible = false,
                BackgroundColor = Color.Gray,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            var workOrderButtonsRow = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Orientation = StackOrientation.Horizontal,
                Children = { ButtonCompleteWorkOrder, ButtonBeginWorkOrder, LabelWorkOrderTasks }
            };
            Grid.SetRow(workOrderButtonsRow, 2);
            Grid.SetColumn(workOrderButtonsRow, 0);
            Grid.SetColumnSpan(workOrderButtonsRow, 3);
            detailGrid.Children.Add(workOrderButtonsRow);

            var taskItemTemplate = new TaskItemTemplate { root = this };
            ListViewTasks = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorColor = Color.Black,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(taskItemTemplate.LoadDataTemplate)
            };
            ListViewTasks.ItemSelected += ListViewTasks_ItemSelected;
            var tasksRow = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ListViewTasks }
            };
            Grid.SetRow(tasksRow, 3);
            Grid.SetColumn(tasksRow, 0);
            Grid.SetColumnSpan(tasksRow, 3);
            detailGrid.Children.Add(tasksRow);

            StackLayoutWorkOrderDetail = new StackLayout
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { WorkOrderHeaderGrid, detailGrid }
            };

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { AbsoluteLayoutActivityIndicatorr, StackLayoutWorkOrderDetail }
            };
        }
    }
}
