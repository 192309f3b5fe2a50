/*
 * Drives the phone app's work-order screens through a PhoneSession and checks the rendered screen
 * text and the Db rows and vehicle logs each action leaves behind. Open seeds the Db before
 * sign-in. LogCount takes a snapshot before an action, and LogsAfter then returns only the logs
 * that action appended. Top walks the live Xamarin.Forms page tree, and Field reads a page's
 * private named control by reflection, for colours and binding contexts the screen text does not
 * carry.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ellevel.MTS.MobileApp;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Plugin.Geolocator;
using StubApi;
using Xamarin.Forms;
using Xunit;

namespace Ellevel.MTS.Tests
{
    /// <summary>Work orders: the main page's lists, the detail page, begin, route, pause and
    /// resume, cancel, complete and back, for driver 1 on vehicle 1 (active rows 101 open, 102 in
    /// progress, 103 paused, 104 open collection).</summary>
    public class WorkOrderTests
    {
        static PhoneSession Open(Action<Db> seed = null)
        {
            var s = new PhoneSession();
            // Seeding before sign-in means the main page loads the changed rows. The lock keeps
            // the seed from interleaving with other code that locks the Db.
            lock (s.Db) seed?.Invoke(s.Db);
            s.StartSignedIn(1, 1);
            return s;
        }

        /// <summary>
        /// Takes no lock itself; callers hold it, either inside a seed or in a lock statement.
        /// </summary>
        static WorkOrder Order(Db db, long id) => db.WorkOrders.First(w => w.Id == id);
        static WorkTask Task(Db db, long id) => db.Tasks.First(t => t.Id == id);
        /// <summary>
        /// Skip(count) with a count taken earlier by LogCount leaves just the logs appended since.
        /// </summary>
        static VehicleLog[] LogsAfter(PhoneSession s, int count) { lock (s.Db) return s.Db.VehicleLogs.Skip(count).ToArray(); }
        static int LogCount(PhoneSession s) => LogsAfter(s, 0).Length;

        /// <summary>
        /// Named controls are reached as non-public instance fields. A wrong name makes GetField
        /// return null, and the call then throws a NullReferenceException.
        /// </summary>
        static T Field<T>(object page, string name) => (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

        /// <summary>The innermost page on screen.</summary>
        static Page Top()
        {
            Page page = Application.Current.MainPage;
            while (true)
            {
                // A FlyoutPage leads to its Detail and a NavigationPage to its CurrentPage; any
                // other page ends the walk.
                var next = page is FlyoutPage f ? f.Detail : page is NavigationPage n ? n.CurrentPage : null;
                if (next == null) return page;
                page = next;
            }
        }

        [Fact]
        public void MainPageListsActiveAndLastFiveCompletedOrders()
        {
            using var s = Open();
            Assert.Contains("0: İş Emri No: 101 | Dağıtım | Sabah dağıtımı | İstanbul | İstanbul | 02/06/2025 09:00 | Nokta | 4 | Açık", s.Screen);
            // The active list holds exactly the four active orders, in id order.
            Assert.Equal(new[] { "101", "102", "103", "104" }, Regex.Matches(s.Screen, @"\d: İş Emri No: (\d+)").Select(m => m.Groups[1].Value));
            // Eight system parameters are loaded at sign-in.
            Assert.Equal(8, Settings.SystemParameters.Count);
            var completed = s.Run("tab 1");
            // The completed tab shows the five most recent completed orders, highest id first.
            Assert.Equal(new[] { "97", "96", "95", "94", "93" }, Regex.Matches(completed, @"\d: İş Emri No: (\d+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void NoActiveOrderIsSaid()
        {
            // With every order at status 2, the same status a completed order gets below, the main
            // page alerts that none is active.
            using var s = Open(db => db.WorkOrders.ForEach(w => w.Status = 2));
            Assert.Contains("alert: \"\" \"Aktif İş Emri Bulunmamaktadır\" [Tamam]", s.Screen);
        }

        [Theory]
        [InlineData(0, "refresh ListViewActiveWorkOrders", "| 26/05/2025 09:00 | Nokta | 1 | Devam Ediyor")]
        [InlineData(0, "tap refresh_icon.png", "| 26/05/2025 09:00 | Nokta | 1 | Devam Ediyor")]
        [InlineData(1, "refresh ListViewCompletedWorkOrders", "4: İş Emri No: 92 | Toplama |")]
        [InlineData(1, "tap refresh_icon.png", "4: İş Emri No: 92 | Toplama |")]
        public void PullToRefreshAndToolbarReloadTheirTab(int tab, string command, string row)
        {
            using var s = Open();
            s.Run("tab " + tab);
            // Reopening completed order 97 behind the app's back checks the reload. On the active
            // tab it appears in progress, and on the completed tab order 92 moves up into the
            // fifth row.
            lock (s.Db) Order(s.Db, 97).Status = 1;
            Assert.Contains(row, s.Run(command));
            // The refreshing indicator is cleared once the reload ends.
            Assert.DoesNotContain("refreshing", s.Screen);
            if (tab == 0)
                Assert.Contains("İş Emri No: 103 | Toplama | İade toplama | İstanbul | İstanbul | 02/06/2025 09:00 | Nokta | 2 | Duraklatıldı", s.Screen);
        }

        [Fact]
        public void SelectingAnOrderShowsItsDetailAndMakesItTheSelectedOne()
        {
            // Sequence number 9 moves task 1004 to the end of the order's sequence.
            using var s = Open(db => Task(db, 1004).SequenceNumber = 9);
            var screen = s.Run("select ListViewActiveWorkOrders 0");
            Assert.Contains("> WorkOrderDetailSecondPage \"İş Emri Detayları\"", screen);
            Assert.Contains("label: 101\nbutton: Rota\nbutton ButtonCancelWorkOrder: İptal\nlabel: Durum\nlabel LabelWorkOrderStatus: Açık\nlabel: Dağıtım\nlabel: Not\nlabel: Sabah dağıtımı\n"
                + "label: T. Ağırlık\nlabel: 102.0\nlabel: T. Desi\nlabel: 122.4\nlabel: T. Paket\nlabel: 9\nbutton ButtonBeginWorkOrder: iş Emrine Başla\n", screen);
            Assert.Contains("0: Sip.No: SIP-1001 | Ref.No: RF1001 | Teslim Zamanı: 02/06/2025 10:00 | Teslim Firma: Yıldız Market | 2 paket", screen);
            // Selecting stores the order id on the logged-in user; Back resets it to 0.
            Assert.Equal(101, App.LoggedInUser.SelectedWorkOrder_Id);
            var shown = (WorkOrderModel)Top().BindingContext;   // the target is the last stop in sequence
            Assert.Equal(("Şişli", "Şişli"), (shown.TargetFirmCity, shown.TargetAddress3));
        }

        [Theory]
        [InlineData(0, false)]   // open
        [InlineData(2, false)]   // paused
        [InlineData(1, true)]    // in progress
        public void StopRowOpensTheStopOnlyWhileTheOrderRuns(int row, bool opens)
        {
            using var s = Open();
            s.Run("select ListViewActiveWorkOrders " + row);
            // Only row 1, the in-progress order, opens a stop from its list.
            Assert.Equal(opens, s.Run("select ListViewTasks 0").Contains("> TaskDetailSecondPage"));
        }

        [Fact]
        public void BeginStartsTheOrderAndLogsItsPositions()
        {
            using var s = Open();
            // The position is set before beginning so that the begin log has coordinates.
            s.Run("gps 41.032 28.677");
            s.Run("select ListViewActiveWorkOrders 0");
            int before = LogCount(s);
            var screen = s.Run("tap iş Emrine Başla");
            Assert.Contains("button ButtonTimeOut: Ara Ver", screen);
            Assert.Contains("label LabelWorkOrderStatus: Devam Ediyor", screen);
            Assert.Equal(Color.Orange, Field<Label>(Top(), "LabelWorkOrderStatus").TextColor);
            Assert.Contains("label LabelWorkOrderTasks: İş Emri Görevleri", screen);
            Assert.DoesNotContain("ButtonBeginWorkOrder", screen);
            lock (s.Db) Assert.Equal(1, Order(s.Db, 101).Status);
            // Begin writes exactly one log: type 0, with the position and the vehicle, user and
            // order ids.
            var begun = Assert.Single(LogsAfter(s, before));
            Assert.Equal((0m, 41.032m, 28.677m, 1L, 1L, 101L), (begun.MovementType, begun.Latitude, begun.Longitude, begun.Vehicle_Id, begun.User_Id, begun.WorkOrder_Id));
            // Begin starts position listening, and that listening writes the logs below.
            Assert.True(CrossGeolocator.Current.IsListening);
            s.Run("gps 40.9876 29.0265");   // at stops 1001 and 1002
            // A position at stops 1001 and 1002 logs type 3 for those two and type 4 for three
            // others.
            Assert.Equal(new[] { 3, 3, 4, 4, 4 }, LogsAfter(s, before + 1).Select(l => (int)l.MovementType).OrderBy(t => t));
        }

        [Fact]
        public void BeginWithoutAFixShowsTheStartedOrderAndLogsNothing()
        {
            using var s = Open();
            s.Run("select ListViewActiveWorkOrders 0");
            int before = LogCount(s);
            // With no position yet, begin still starts the order.
            var screen = s.Run("tap iş Emrine Başla");
            Assert.Contains("label LabelWorkOrderStatus: Devam Ediyor", screen);
            Assert.DoesNotContain("busy", screen);
            // Without a position, no log is written.
            Assert.Equal(before, LogCount(s));
        }

        [Theory]
        [InlineData(40.9876, 0.0012, "3 3 4 4 4")]   // about 134 m north of stops 1001 and 1002
        [InlineData(40.9876, 0.0014, "4 4 4 4 4")]   // about 156 m
        [InlineData(40.903, 0, "3 3 4 4 4")]         // at the stops, where the cosine rounds above 1
        public void EachNewPositionLogsThreeWithin150MetresOfAnOpenStopAndFourBeyond(double stops, double north, string types)
        {
            // Moves both stops to the given latitude; they share longitude 29.0265 with the new
            // position.
            using var s = Open(db => { Task(db, 1001).Latitude = Task(db, 1002).Latitude = (decimal)stops; });
            s.Run("gps 41.032 28.677");
            s.Run("select ListViewActiveWorkOrders 0");
            s.Run("tap iş Emrine Başla");
            int before = LogCount(s);
            // Invariant formatting keeps the decimal point whatever the culture. Case trace:
            // 0.0012° north is about 0.0012 × 111.2 km ≈ 133 m, within 150, so the two stops log
            // 3. 0.0014° is about 156 m, over 150, so all five log 4.
            s.Run(FormattableString.Invariant($"gps {stops + north} 29.0265"));
            var logs = LogsAfter(s, before);
            Assert.Equal(types, string.Join(" ", logs.Select(l => (int)l.MovementType).OrderBy(t => t)));
            // Each log stores the device latitude, which is the seeded latitude plus the offset.
            Assert.All(logs, l => Assert.Equal(((decimal)stops + (decimal)north, 101L), (l.Latitude, l.WorkOrder_Id)));
        }

        [Theory]
        [InlineData(true, "40.9805,28.8721/40.9876,29.0265/40.9876,29.0265/41.0601,28.9873")]    // nearest first from the device
        [InlineData(false, "40.9876,29.0265/40.9876,29.0265/41.0601,28.9873/40.9805,28.8721")]   // by ShippingOrder
        public void RouteOpensDirectionsThroughTheOpenStopsAndBackToTheStart(bool dynamic, string stops)
        {
            // Task 1003 is closed (status 2), so its coordinates are left out of the route.
            using var s = Open(db => { Order(db, 101).UseDynamicRouting = dynamic; Task(db, 1003).Status = 2; });
            // The device position becomes the route's starting point, @41,28.9.
            s.Run("gps 41.0 28.9");
            s.Run("select ListViewActiveWorkOrders 0");
            // The URL runs from the device through the open stops (the shared address appears
            // twice) and back to the order's start at 41.032, 28.677. With dynamic routing,
            // 40.9805, 28.8721 comes first because it is only about 0.02° and 0.03° from 41.0,
            // 28.9, nearer than the others.
            Assert.Contains("open https://www.google.com/maps/dir/@41,28.9/" + stops + "/41.032,28.677/am=t/data=!5m1!1e1\n", s.Run("tap Rota"));
        }

        [Theory]
        [InlineData(true, "start", "Başlangıç konum bilgileri tanımlı değil!")]
        [InlineData(false, "start", "Başlangıç konum bilgileri tanımlı değil!")]
        [InlineData(true, "open stop", "Teslim konumlarından biri tanımlı değil!")]
        [InlineData(false, "closed stop", "Teslim konumlarından biri tanımlı değil!")]
        public void RouteWarnsOfAMissingCoordinate(bool dynamic, string missing, string warning)
        {
            using var s = Open(db =>
            {
                var w = Order(db, 101);
                w.UseDynamicRouting = dynamic;
                // Zero latitude and longitude count as a missing coordinate.
                if (missing == "start") w.Latitude = w.Longitude = 0;
                else { var t = Task(db, 1003); t.Latitude = t.Longitude = 0; t.Status = missing == "open stop" ? 0 : 2; }
            });
            s.Run("gps 41.0 28.9");
            s.Run("select ListViewActiveWorkOrders 0");
            // Case trace: a missing start warns in both modes. A missing open stop warns with
            // dynamic routing, and a missing closed stop warns without it.
            Assert.Contains($"alert: \"Uyarı!\" \"{warning}\" [Tamam]", s.Run("tap Rota"));
            // After a warning, no URL is opened.
            Assert.DoesNotContain("open https", s.Screen);
        }

        [Fact]
        public void PauseAsksAReasonThenLogsItAndReturnsToTheMainPage()
        {
            using var s = Open();
            s.Run("gps 41.0 28.9");
            // Row 1 is order 102, the in-progress one.
            s.Run("select ListViewActiveWorkOrders 1");
            Assert.Contains("-- popup ReasonForTimeOut \"Mola Nedeni\" --", s.Run("tap Ara Ver"));
            Assert.Contains("alert: \"Uyarı!\" \"Lütfen bir neden seçiniz.\" [Tamam]", s.Run("tap Kaydet"));
            s.Run("ok");
            // Picker index 2 is logged as reason id 3.
            s.Run("pick PickerTimeOut 2");
            int before = LogCount(s);
            var screen = s.Run("tap Kaydet");
            Assert.Contains("> MainPage", screen);
            Assert.Contains("1: İş Emri No: 102 | Dağıtım | Öğleden sonra dağıtımı | İstanbul | İstanbul | 02/06/2025 09:00 | Nokta | 4 | Duraklatıldı", screen);
            var log = Assert.Single(LogsAfter(s, before));
            // Pause writes one type-5 log carrying the reason and the order id.
            Assert.Equal((5m, 3, 102L), (log.MovementType, log.StopDeliveryReasonId, log.WorkOrder_Id));
            // Status 3 is the paused state shown on the main page.
            lock (s.Db) Assert.Equal(3, Order(s.Db, 102).Status);
        }

        [Fact]
        public void ResumeLogsTheEndOfThePauseAndReloadsInProgress()
        {
            using var s = Open();
            s.Run("gps 41.0 28.9");
            // Row 2 is order 103, the paused one.
            s.Run("select ListViewActiveWorkOrders 2");
            int before = LogCount(s);
            var screen = s.Run("tap Ara Bitir");
            Assert.Contains("label LabelWorkOrderStatus: Devam Ediyor", screen);
            Assert.Contains("button ButtonTimeOut: Ara Ver", screen);
            Assert.DoesNotContain("Ara Bitir", screen);
            // Ending the pause writes one type-6 log.
            Assert.Equal(6m, Assert.Single(LogsAfter(s, before)).MovementType);
            // The order returns to status 1.
            lock (s.Db) Assert.Equal(1, Order(s.Db, 103).Status);
        }

        [Fact]
        public void CancelAsksAReasonThenCancelsTheOrder()
        {
            using var s = Open();
            s.Run("gps 41.0 28.9");
            s.Run("select ListViewActiveWorkOrders 0");
            Assert.Contains("-- popup ReasonForWorkOrderCancel", s.Run("tap İptal"));
            Assert.Contains("alert: \"Uyarı!\" \"Lütfen bir neden seçiniz.\" [Tamam]", s.Run("tap Kaydet"));
            s.Run("ok");
            // Picker index 0 is logged as reason id 1.
            s.Run("pick PickerCancelReason 0");
            int before = LogCount(s);
            var screen = s.Run("tap Kaydet");
            // The cancelled order drops out, leaving three active rows.
            Assert.Contains("list ListViewActiveWorkOrders: 3 rows", screen);
            Assert.DoesNotContain("İş Emri No: 101", screen);
            var log = Assert.Single(LogsAfter(s, before));
            Assert.Equal((7m, 101L, 1), (log.MovementType, log.WorkOrder_Id, log.StopDeliveryReasonId));
            // A cancelled order has status 4.
            lock (s.Db) Assert.Equal(4, Order(s.Db, 101).Status);
        }

        [Fact]
        public void CompleteClosesTheOrderAndStopsListening()
        {
            using var s = Open();
            s.Run("gps 41.032 28.677");
            s.Run("select ListViewActiveWorkOrders 0");
            s.Run("tap iş Emrine Başla");
            s.Run("back");
            // Marking all of order 101's tasks done behind the app, then reopening it, makes the
            // complete button appear.
            lock (s.Db) s.Db.Tasks.Where(t => t.WorkOrder_Id == 101).ToList().ForEach(t => t.Status = 2);
            s.Run("select ListViewActiveWorkOrders 0");
            int before = LogCount(s);
            Assert.Contains("alert: \"\" \"İş Emri Tamamlandı\" [Tamam]", s.Run("tap İş Emrini Tamamla"));
            // Completion stops position listening.
            Assert.False(CrossGeolocator.Current.IsListening);
            Assert.DoesNotContain("İş Emri No: 101", s.Run("ok"));
            Assert.Contains("> MainPage", s.Screen);
            Assert.Equal(1m, Assert.Single(LogsAfter(s, before)).MovementType);
            // Completion sets status 2 and stamps today's date.
            lock (s.Db) Assert.Equal((2m, DateTime.Today), (Order(s.Db, 101).Status, Order(s.Db, 101).ActualDeliveryDate.Value.Date));
            s.Run("gps 40.9876 29.0265");
            // A later position adds no log because listening has stopped.
            Assert.Equal(before + 1, LogCount(s));
            // The completed tab now starts with order 101.
            Assert.Contains("0: İş Emri No: 101 |", s.Run("tab 1"));
        }

        [Fact]
        public void BackReturnsToTheMainPageAndClearsTheSelectedOrder()
        {
            using var s = Open();
            s.Run("select ListViewActiveWorkOrders 0");
            var screen = s.Run("back");
            Assert.Contains("> MainPage \"İş Emirleri\"", screen);
            // Back leaves without asking.
            Assert.DoesNotContain("alert", screen);
            Assert.Equal(0, App.LoggedInUser.SelectedWorkOrder_Id);
        }

        [Theory]
        [InlineData(0, 0, "ButtonCancelWorkOrder ButtonBeginWorkOrder")]
        [InlineData(0, 1, "ButtonCancelWorkOrder")]                       // a partly done open order cannot begin
        [InlineData(1, 1, "ButtonTimeOut LabelWorkOrderTasks")]
        [InlineData(1, 5, "ButtonTimeOut ButtonCompleteWorkOrder")]
        [InlineData(3, 1, "ButtonCloseTimeOut LabelWorkOrderTasks")]
        public void EachStatusShowsItsButtons(int status, int doneStops, string shown)
        {
            using var s = Open(db =>
            {
                Order(db, 101).Status = status;
                db.Tasks.Where(t => t.WorkOrder_Id == 101).Take(doneStops).ToList().ForEach(t => t.Status = 2);
            });
            var screen = s.Run("select ListViewActiveWorkOrders 0");
            // The regex picks the named buttons and the tasks label in screen order. An untouched
            // open order shows cancel and begin, and an open order with a stop done shows only
            // cancel. An in-progress order shows pause and the task list, with complete replacing
            // the list once all five stops are done. A paused order shows the resume button and
            // the list.
            Assert.Equal(shown, string.Join(" ", Regex.Matches(screen, @"^(?:button|label) (Button\w+|LabelWorkOrderTasks):", RegexOptions.Multiline).Select(m => m.Groups[1].Value)));
        }

        [Theory]
        [InlineData(0, "Açık", "#b71c1c", "#b71c1c", "Dağıtım", "#b71c1c", "#FFB71C1C")]
        [InlineData(1, "Devam Ediyor", "Orange", "#b71c1c", "Dağıtım", "Orange", "#FFFFA500")]
        [InlineData(2, "Duraklatıldı", "#b71c1c", "#1c89b7", "Toplama", "Orange", "#FFB71C1C")]
        [InlineData(3, "Açık", "#b71c1c", "#1c89b7", "Toplama", "#1c89b7", "#FFB71C1C")]
        public void StatusAndColourLabels(int row, string status, string listStatusColour, string typeColour, string type, string headerColour, string statusColour)
        {
            using var s = Open();
            // List colours come from the bound models, read straight from the ListView's
            // ItemsSource.
            var listed = ((System.Collections.Generic.IList<WorkOrderModel>)Field<ListView>(Top(), "ListViewActiveWorkOrders").ItemsSource)[row];
            Assert.Equal((status, listStatusColour, typeColour, type), (listed.WorkOrderStatus, listed.WorkOrderStatusColor, listed.WorkOrderTypeColor, listed.Label_OperationType));
            s.Run("select ListViewActiveWorkOrders " + row);
            var shown = (WorkOrderModel)Top().BindingContext;
            // Rows 2 and 3 show that the detail header colour can differ from the list status
            // colour: orange for the paused order and blue for the open collection.
            Assert.Equal((status, type, headerColour), (shown.WorkOrderStatus, shown.Label_OperationType, shown.LabelColor));
            var label = Field<Label>(Top(), "LabelWorkOrderStatus");
            // ToHex returns the alpha-prefixed form, so #b71c1c reads #FFB71C1C and orange reads
            // #FFFFA500.
            Assert.Equal((status, statusColour), (label.Text, label.TextColor.ToHex()));
        }

        [Fact]
        public void StopColoursFollowTheirStatusAndANonDeliveryReasonMakesThemRed()
        {
            // A non-delivery reason on task 1006 makes its colour red whatever its status.
            using var s = Open(db => Task(db, 1006).NotDeliveredReason_Id = 1);
            s.Run("select ListViewActiveWorkOrders 1");
            // Ordering by Id lines the colours up with order 102's five stops.
            var stops = ((WorkOrderModel)Top().BindingContext).Tasks.OrderBy(t => t.Id).Select(t => t.CarColor);
            Assert.Equal(new[] { "Red", "Gray", "Green", "Gray", "Orange" }, stops);
        }
    }
}
