/*
 * Drives the phone app's stop page for order 102 through a scripted PhoneSession, covering its
 * display, the reached, delivery and not-delivered actions, per-line quantities and barcode reads.
 * Each test seeds the shared Db before sign-in through OpenStop, sends text commands with Run and
 * asserts on the screen text each command returns. Afterwards it reads tasks and vehicle logs back
 * from the Db under its lock. The theories show what each parameter code switches: 004 is
 * ticked-row mode, 006 the barcode button, 002 the radius check and 005 the required waybill.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Ellevel.MTS.MobileApp.Codes.Models;
using StubApi;
using Xamarin.Forms;
using Xunit;

namespace Ellevel.MTS.Tests
{
    /// <summary>Stops of order 102 (in progress) for driver 1 on vehicle 1: SIP-1006 and SIP-1007
    /// share an address at 40.9876, 29.0265, SIP-1009 has no coordinates; branch 1 checks the
    /// position within 500 m.</summary>
    public class StopTests
    {
        /// <summary>
        /// At latitude 41 degrees, 0.0001 degree of longitude is about 0.0001 × 111.3 km × cos 41°
        /// ≈ 8 m east of the shared address, well inside the 500 m branch radius.
        /// </summary>
        const string Near = "gps 40.9876 29.0266";

        /// <summary>A signed-in start on the seed, changed first by seed, with the stop of the
        /// order opened.</summary>
        static PhoneSession OpenStop(string no, Action<Db> seed = null)
        {
            // Each test gets its own session, which the test's using declaration disposes.
            var s = new PhoneSession();
            // The seed runs before sign-in, so changed parameters and rows are already in place
            // when the app first loads them. The lock keeps the change from interleaving with
            // other code that locks the same Db.
            lock (s.Db) seed?.Invoke(s.Db);
            s.StartSignedIn(1, 1);
            // Row 1 of the active list is order 102, the in-progress one, and only an in-progress
            // order opens its stops.
            var order = s.Run("select ListViewActiveWorkOrders 1");
            // The regex finds the row index printed before "Sip.No: <no>" on the work-order page,
            // and ListViewTasks selects that index, so the helper does not depend on the stops'
            // order. This page writes "Sip.No", while the stop page writes "Sip. No".
            s.Run("select ListViewTasks " + Regex.Match(order, @"(\d+): Sip\.No: " + no).Groups[1].Value);
            return s;
        }

        /// <summary>
        /// Takes the first row for the code whose branch_id is at most 1, so it can hit a shared
        /// row or branch 1's own. First throws if no such row exists. Callers use it only inside a
        /// seed, where the Db lock is already held.
        /// </summary>
        static void Param(Db db, string code, int value) => db.SysParameters.First(p => p.parametre_kod == code && p.branch_id <= 1).parametre_deger = value;
        /// <summary>
        /// The read takes the Db lock so it sees what the app's actions wrote.
        /// </summary>
        static WorkTask Task(PhoneSession s, long id) { lock (s.Db) return s.Db.Tasks.First(t => t.Id == id); }
        /// <summary>
        /// In these tests, movement type 2 is what the reached button writes, and 1 is what a
        /// delivery or not-delivered outcome writes.
        /// </summary>
        static VehicleLog[] Logs(PhoneSession s, int type) { lock (s.Db) return s.Db.VehicleLogs.Where(l => l.MovementType == type).ToArray(); }

        /// <summary>The items of the list on the top page.</summary>
        static T[] Rows<T>(string list) => ((IEnumerable)StandIn.Screen.Visible.Last().FindByName<ListView>(list).ItemsSource).Cast<T>().ToArray();

        [Fact]
        public void StopPageShowsTheStopWithItsRelatedTasks()
        {
            using var s = OpenStop("SIP-1006");
            // SIP-1006 has coordinates, so the label shows them, and it shares the address with
            // one other task.
            Assert.Contains("label LabelCoordinates: Koordinat: 40.9876, 29.0265", s.Screen);
            Assert.Contains("label: Aynı adreste 1 görev daha var", s.Screen);
            Assert.Contains("0: Sip. No: SIP-1006 Standart | Sip: 16 | Teslim: 0 | >", s.Screen);
            Assert.Contains("1: Sip. No: SIP-1007 Standart | Sip: 6 | Teslim: 0 | >", s.Screen);
            // In the default non-selective mode this checkbox starts unticked; ticking it brings
            // the related task into reached and delivery.
            Assert.Contains("checkbox CheckboxUpdateTaskThird: [ ]", s.Screen);
        }

        [Fact]
        public void ReachedLogsEachTaskTakenAndDisablesTheButton()
        {
            using var s = OpenStop("SIP-1006");
            // With no GPS position yet, the reached tap only raises an alert. Dismissing it leaves
            // the button enabled and writes no log.
            Assert.Contains("\"Konum bilgilerinize ulaşılamıyor.Lütfen tekrar deneyiniz!\"", s.Run("tap ButtonReachedTask"));   // no fix
            Assert.Contains("button ButtonReachedTask: Noktaya Ulaştım\n", s.Run("ok"));
            Assert.Empty(Logs(s, 2));
            s.Run("check CheckboxUpdateTaskThird");
            // The logs take this device latitude, not the task's stored one.
            s.Run("gps 40.9877 29.0266");
            Assert.Contains("alert: \"Uyarı!\" \"Konumunuz güncellendi!\" [Tamam]", s.Run("tap ButtonReachedTask"));
            // After success the button is disabled; the theory below ties this to a task status
            // above 0.
            Assert.Contains("button ButtonReachedTask: Noktaya Ulaştım [disabled]", s.Run("ok"));
            Assert.Equal(new long?[] { 1006, 1007 }, Logs(s, 2).Select(l => l.Task_Id).OrderBy(i => i));
            Assert.All(Logs(s, 2), l => Assert.Equal(40.9877m, l.Latitude));
            // Reached moves each covered task to status 1.
            Assert.Equal(1, Task(s, 1006).Status);
            Assert.Equal(1, Task(s, 1007).Status);
        }

        [Fact]
        public void SelectiveReachedTakesOnlyTheTickedRows()
        {
            // Parameter 004 at 1 turns on ticked-row mode, where only rows ticked by a scan or a
            // checkbox are acted on.
            using var s = OpenStop("SIP-1006", db => Param(db, "004", 1));
            s.Run("tap ButtonBarcodeRead");
            // Scanning SIP-1007's reference ticks its row, and cancel returns to the stop page.
            s.Run("scan RF1007");
            s.Run("tap ButtonSkuEditCancel");
            s.Run(Near);
            Assert.Contains("\"Konumunuz güncellendi!\"", s.Run("tap ButtonReachedTask"));
            Assert.Equal(1007, Assert.Single(Logs(s, 2)).Task_Id);
            // SIP-1006 stays at 0 because it was never ticked.
            Assert.Equal((0m, 1m), (Task(s, 1006).Status, Task(s, 1007).Status));
        }

        [Fact]
        public void CustomerCoordinatesAreSavedAndThePageReloadsWithThem()
        {
            using var s = OpenStop("SIP-1009");
            // SIP-1009 has no coordinates, so the label shows the missing-coordinates text in red.
            Assert.Contains("label LabelCoordinates: Müşterinin koordinat bilgileri mevcut değildir.", s.Screen);
            Assert.Equal(Color.Red, StandIn.Screen.Visible.Last().FindByName<Label>("LabelCoordinates").TextColor);
            Assert.Contains("alert: \"\" \"Güncellemek istediğinizden emin misiniz?\" [Evet] [Hayır]", s.Run("tap Koordinat Güncelle"));
            // Confirming before any GPS position exists ends in a failure alert and saves nothing.
            Assert.Contains("\"Koordinat bilgisi alınamadı\"", s.Run("choose Evet"));
            s.Run("ok");
            s.Run("gps 40.95 29.1");
            s.Run("tap Koordinat Güncelle");
            Assert.Contains("\"Koordinat başarılı bir şekilde güncellendi\"", s.Run("choose Evet"));
            var screen = s.Run("ok");
            // After a successful save the stop page is shown again with the new position, and the
            // stack still reads three pages.
            Assert.Contains("NavigationPage [3] > TaskDetailSecondPage", screen);
            Assert.Contains("label LabelCoordinates: Koordinat: 40.95, 29.1", screen);
            Assert.Equal(40.95m, Task(s, 1009).Latitude);
            Assert.Equal(29.1m, Task(s, 1009).Longitude);
            // Now that coordinates exist, the confirm prompt uses the other wording.
            Assert.Contains("\"Müşterinin koordinatları mevcuttur.Güncellemek istediğinizden emin misiniz?\"", s.Run("tap Koordinat Güncelle"));
            // With the backend stopped, the save fails and the alert reports it.
            s.StopBackend();
            Assert.Contains("\"Koordinat bilgisi güncellenemedi\"", s.Run("choose Evet"));
        }

        [Fact]
        public void DeliveryCompletesTheTasksAndOpensTheWorkOrder()
        {
            using var s = OpenStop("SIP-1006");
            s.Run("check CheckboxUpdateTaskThird");
            s.Run(Near);
            // The delivery page counts two tasks because the related checkbox was ticked.
            var page = s.Run("tap ButtonTaskDelivery");
            Assert.Contains("DeliveryInformationSecondPage \"Teslimat Bilgisi\"", page);
            Assert.Contains("label: 2 görev için işlem yapıyorsunuz.", page);
            Assert.Contains("picker PickerLateDeliveryReason: \"\" [Trafik yoğunluğu | Araç arızası", page);
            // Completing without a receiver name is refused with an alert.
            Assert.Contains("\"Lütfen teslim alan kişiyi belirtiniz.\"", s.Run("tap ButtonComplete"));
            s.Run("ok");
            s.Run("type EntryConsignee Ayşe Kara");
            // Picker index 1 is stored as LateDeliveryReason_Id 2 below, so in this seed the index
            // and the id differ by one.
            s.Run("pick PickerLateDeliveryReason 1");
            Assert.Contains("> WorkOrderDetailSecondPage", s.Run("tap ButtonComplete"));
            foreach (var id in new long[] { 1006, 1007 })
            {
                var t = Task(s, id);
                // DeliveryPointLatitude is the device latitude from Near (40.9876), not the
                // task's.
                Assert.Equal((2m, "Ayşe Kara", 2L, 40.9876m), (t.Status, t.Consignee, t.LateDeliveryReason_Id, t.DeliveryPointLatitude));
                Assert.NotNull(t.ActualDeliveryDate);
                // Every line is completed to its full ordered quantity.
                Assert.All(t.TaskDetails, l => Assert.Equal(l.Sip_miktar, l.Teslim_miktar));
            }
            // One type-1 log is written per delivered task.
            Assert.Equal(new long?[] { 1006, 1007 }, Logs(s, 1).Select(l => l.Task_Id).OrderBy(i => i));
        }

        [Fact]
        public void DeliveryMarksEachTasksOwnLinesWhenTheFirstHasNone()
        {
            // Emptying SIP-1006's lines checks that delivery still marks SIP-1007's own line when
            // the first task has none.
            using var s = OpenStop("SIP-1006", db => db.Tasks.First(t => t.Id == 1006).TaskDetails.Clear());
            s.Run("check CheckboxUpdateTaskThird");
            s.Run(Near);
            s.Run("tap ButtonTaskDelivery");
            s.Run("type EntryConsignee Ayşe Kara");
            // No late-delivery reason is picked, and completion still succeeds.
            Assert.Contains("> WorkOrderDetailSecondPage", s.Run("tap ButtonComplete"));
            var line = Assert.Single(Task(s, 1007).TaskDetails);
            // The single line of SIP-1007 gets status 1 and its ordered 6 as the delivered
            // quantity, matching "Sip: 6" on the stop page.
            Assert.Equal((1, 6m), (line.Status, line.Teslim_miktar));
        }

        [Fact]
        public void NotDeliveredSetsTheReasonAndOpensTheWorkOrder()
        {
            // Seeding a delivered quantity of 5 on SIP-1006's first line shows that not-delivered
            // resets it to 0.
            using var s = OpenStop("SIP-1006", db => db.Tasks.First(t => t.Id == 1006).TaskDetails[0].Teslim_miktar = 5);
            s.Run(Near);
            var popup = s.Run("tap ButtonNonDeliverableTask");
            Assert.Contains("-- popup ReasonForNotBeingDelivered \"Teslim edilememe nedeni\" --", popup);
            // Saving without a reason is refused.
            Assert.Contains("\"Lütfen bir neden seçiniz.\"", s.Run("tap Kaydet"));
            s.Run("ok");
            // Picker index 2 is stored as NotDeliveredReason_Id 3 below.
            s.Run("pick PickerNonDeliveredTask 2");
            Assert.Contains("> WorkOrderDetailSecondPage", s.Run("tap Kaydet"));
            // Both tasks at the address are marked, even though the related checkbox was never
            // ticked here.
            foreach (var id in new long[] { 1006, 1007 })
            {
                Assert.Equal((2m, 3L), (Task(s, id).Status, Task(s, id).NotDeliveredReason_Id));
                Assert.All(Task(s, id).TaskDetails, l => Assert.Equal(0m, l.Teslim_miktar));
            }
            Assert.Equal(new long?[] { 1006, 1007 }, Logs(s, 1).Select(l => l.Task_Id).OrderBy(i => i));
        }

        [Fact]
        public void SkuLinesTakeAShortLineWithItsReasonAndCompleteTheRest()
        {
            using var s = OpenStop("SIP-1006");
            Assert.Contains("button ButtonSkuDelivery: Ürün Teslimi Tamamla", s.Run("select ListViewProducts 0"));
            s.Run("select ListViewSkus 0");
            s.Run("type EntryMiktar 10");
            s.Run("tap ButtonSkuEditDelivery");
            Assert.Contains("ReasonForMissingOrder", s.Run("ok"));
            // Saving the reason popup with nothing picked gives the generic error alert.
            Assert.Contains("\"Hata oluştu. Lütfen tekrar deneyiniz!\"", s.Run("tap SaveButton"));
            s.Run("ok");
            // Picker index 1 is stored as MissingDetail_ReasonId 2 below.
            s.Run("pick PickerNonDeliveredOrder 1");
            Assert.Contains("\"Değişiklikler kaydedilmiştir.\"", s.Run("tap SaveButton"));
            Assert.Contains("0: Ürün Kodu: SKU-1001 | Ürün Tanımı: Su 5 L | Sip Adet: | 12 | Teslim Adet: | 10 | Eksik yükleme", s.Run("ok"));
            // Only the short line shows its icon.
            Assert.Equal(new[] { true, false }, Rows<TaskDetailModel>("ListViewSkus").Select(l => l.ShowIcon));
            s.Run("select ListViewSkus 1");
            s.Run("type EntryMiktar 4");
            var back = s.Run("tap ButtonSkuEditDelivery");
            Assert.Contains("> SkuDetailPage", back);
            Assert.Contains("1: Ürün Kodu: SKU-1002 | Ürün Tanımı: Ayçiçek Yağı 1 L | Sip Adet: | 4 | Teslim Adet: | 4", back);
            // After this save both lines have status 1. The short line keeps reason id 2, and the
            // full line has reason 0.
            Assert.Contains("\"Paket bilgisi başarılı şekilde güncellenmiştir!\"", s.Run("tap ButtonSkuDelivery"));
            var lines = Task(s, 1006).TaskDetails;
            Assert.Equal((10m, 2L, 1), (lines[0].Teslim_miktar, lines[0].MissingDetail_ReasonId, lines[0].Status));
            Assert.Equal((4m, 0L, 1), (lines[1].Teslim_miktar, lines[1].MissingDetail_ReasonId, lines[1].Status));
        }

        [Fact]
        public void ScannedCodesAreListedAndTheirRowsReadTickedAndDelivered()
        {
            // Ticked-row mode is needed here for the scan to tick a row.
            using var s = OpenStop("SIP-1006", db => Param(db, "004", 1));
            Assert.Contains("> BarcodeScanPage", s.Run("tap ButtonBarcodeRead"));
            s.Run("scan RF1007");
            // XYZ matches no stop, so it is listed in red, while RF1007 matches SIP-1007 and is
            // green.
            s.Run("scan XYZ");
            // Scanning RF1007 a second time adds no row, so the list still holds two.
            Assert.Contains("list ListBarcodes: 2 rows", s.Run("scan RF1007"));
            Assert.Equal(new[] { "RF1007 Green", "XYZ Red" }, Rows<ReadedBarcodesModel>("ListBarcodes").Select(b => b.Barcode + " " + b.TextColor));
            var stop = s.Run("tap ButtonSkuEditCancel");
            Assert.Contains("0: [ ] | Sip. No: SIP-1006 Standart | Sip: 16 | Teslim: 0", stop);
            // Back on the stop page, SIP-1007 is ticked and tagged read, and SIP-1006 stays
            // unticked.
            Assert.Contains("1: [x] | Sip. No: SIP-1007 Standart | Sip: 6 | Teslim: 0 | Okundu", stop);
            s.Run(Near);
            var delivery = s.Run("tap ButtonTaskDelivery");
            // Delivery then covers only the ticked row.
            Assert.Contains("list ListViewTasks: 1 rows\n  0: SIP-1007", delivery);
            s.Run("type EntryConsignee Ali");
            s.Run("tap ButtonComplete");
            // IsBarcodeRead is saved with the delivery, and SIP-1006 is left open at status 0.
            Assert.Equal((2m, true), (Task(s, 1007).Status, Task(s, 1007).IsBarcodeRead));
            Assert.Equal(0m, Task(s, 1006).Status);
        }

        [Theory]
        [InlineData(0, 0, 1, true, true)]
        [InlineData(1, 0, 0, false, true)]
        [InlineData(2, 0, 1, false, false)]
        [InlineData(2, 1, 1, false, true)]
        public void RowsAndButtonsFollowStatusAndParameters(int status, int selective, int barcode, bool reached, bool actions)
        {
            // In every case SIP-1007 is done with a reason, so its row always shows the pink
            // not-delivered colour.
            using var s = OpenStop("SIP-1006", db =>
            {
                Param(db, "004", selective);
                Param(db, "006", barcode);
                db.Tasks.First(t => t.Id == 1006).Status = status;
                var related = db.Tasks.First(t => t.Id == 1007);
                (related.Status, related.NotDeliveredReason_Id) = (2, 3);
            });
            // Case trace: with status 2 and selective 0 (third row) the action buttons disappear,
            // while with selective 1 (fourth row) they stay.
            Assert.Equal(actions, s.Screen.Contains("button ButtonTaskDelivery"));
            // The barcode button also needs parameter 006 at 1, so it is hidden in the second row.
            Assert.Equal(actions && barcode == 1, s.Screen.Contains("button ButtonBarcodeRead"));
            // While the buttons show, reached is disabled once SIP-1006's status is above 0; at
            // status 0 (first row) it stays enabled.
            Assert.Equal(actions && !reached, s.Screen.Contains("Noktaya Ulaştım [disabled]"));
            // Ticked-row mode swaps the third checkbox for the select-all one and gives each row a
            // tick box.
            Assert.Equal(selective == 1, s.Screen.Contains("checkbox CheckboxUpdateTaskAll"));
            Assert.Equal(selective == 0, s.Screen.Contains("checkbox CheckboxUpdateTaskThird"));
            Assert.Equal(selective == 1, s.Screen.Contains("0: [ ] | Sip. No: SIP-1006"));
            var rows = Rows<TaskModel>("ListViewProducts");
            // A started stop row is light green, and an untouched one is white.
            Assert.Equal(status > 0 ? Color.LightGreen : Color.White, rows[0].BackColor);
            Assert.Equal(Color.FromHex("#f7bcbc"), rows[1].BackColor);
        }

        [Theory]
        [InlineData("SIP-1006", "gps 40.9876 29.0315", 1, "Teslimat Bilgisi")]
        [InlineData("SIP-1006", "gps 40.9926 29.0265", 1, "uzak (Mesafe:556 m , Fark:56 m \"")]
        [InlineData("SIP-1009", Near, 1, "\"Seçilen Teslim Noktasında Koordinat bilgisi girilmemiş\"")]
        [InlineData("SIP-1006", "gps 40.9876 29.0335", 0, "Teslimat Bilgisi")]
        public void DeliveryIsHeldToTheBranchRadius(string stop, string gps, int check, string expected)
        {
            // Parameter 002 turns the radius check on (1) or off (0).
            using var s = OpenStop(stop, db => Param(db, "002", check));
            // Case trace from 40.9876, 29.0265: +0.005° longitude is about 0.005 × 111.3 km × cos
            // 41° ≈ 420 m, inside 500. +0.005° latitude is about 556 m, 56 m over, which the alert
            // reports. +0.007° longitude is about 590 m but passes with the check off. SIP-1009
            // has no coordinates and is refused outright.
            s.Run(gps);
            Assert.Contains(expected, s.Run("tap ButtonTaskDelivery"));
        }

        [Theory]
        [InlineData(false, 0, "\"SIP-1006 numaralı siparişe sevk irsaliyesi yükleyiniz!\"")]
        [InlineData(true, 1, "\"Sevk irsaliyesi yüklenmeyen görevler var.!\"")]
        [InlineData(true, 2, "Teslimat Bilgisi")]
        public void RequiredWaybillIsCheckedBeforeDelivery(bool related, int waybills, string expected)
        {
            using var s = OpenStop("SIP-1006", db =>
            {
                // Parameter 005 at 1 requires a type-2 document per task before delivery.
                Param(db, "005", 1);
                // Take(waybills) gives no documents for 0, only SIP-1006's for 1, and both for 2.
                foreach (var id in new long[] { 1006, 1007 }.Take(waybills))
                    db.Documents.Add(new Document { Id = id, Task_Id = id, Type = 2, Name = "irsaliye" });
            });
            // With only the opened stop in play, the alert names its order. With the related task
            // included and one document missing, a general alert is shown instead.
            if (related) s.Run("check CheckboxUpdateTaskThird");
            s.Run(Near);
            Assert.Contains(expected, s.Run("tap ButtonTaskDelivery"));
        }

        [Fact]
        public void SelectiveDeliveryTakesOnlyTickedOpenRows()
        {
            // SIP-1007 is set to status 1, so it can be ticked but is never delivered.
            using var s = OpenStop("SIP-1006", db => { Param(db, "004", 1); db.Tasks.First(t => t.Id == 1007).Status = 1; });
            s.Run(Near);
            // With nothing ticked, the delivery tap stays on the stop page.
            Assert.Contains("> TaskDetailSecondPage", s.Run("tap ButtonTaskDelivery"));
            // In ticked-row mode, tapping a row stays on the stop page instead of opening the
            // row's lines.
            Assert.Contains("> TaskDetailSecondPage", s.Run("select ListViewProducts 0"));
            Assert.Contains("1: [x] | Sip. No: SIP-1007", s.Run("check CheckboxUpdateTaskAll"));
            var delivery = s.Run("tap ButtonTaskDelivery");
            // Only SIP-1006 reaches the delivery page; the ticked SIP-1007 at status 1 is left
            // out.
            Assert.Contains("label: 1 görev için işlem yapıyorsunuz.", delivery);
            Assert.Contains("0: SIP-1006", delivery);
            Assert.DoesNotContain("SIP-1007", delivery);
        }

        [Theory]
        [InlineData(1, 0, "Sipariş Toplanamadı", "Toplayamama nedeni", "> WorkOrderDetailSecondPage")]
        [InlineData(0, 1, "Sipariş Teslim Edilemedi", "Teslim edilememe nedeni", "> TaskDetailSecondPage")]
        public void NotDeliveredFollowsOperationTypeAndSelectiveDelivery(byte operation, int selective, string button, string title, string page)
        {
            // OperationType 1 gives the collection wording and 0 the distribution wording, as the
            // button and popup titles in the cases show.
            using var s = OpenStop("SIP-1006", db => { db.WorkOrders.First(w => w.Id == 102).OperationType = operation; Param(db, "004", selective); });
            Assert.Contains("button ButtonNonDeliverableTask: " + button, s.Screen);
            if (selective == 1) s.Run("check CheckboxUpdateTaskAll");
            Assert.Contains($"-- popup ReasonForNotBeingDelivered \"{title}\" --", s.Run("tap ButtonNonDeliverableTask"));
            s.Run("pick PickerNonDeliveredTask 0");
            // The collection case returns to the work-order page, while the distribution case in
            // ticked-row mode stays on the stop page.
            Assert.Contains(page, s.Run("tap Kaydet"));
            // Picker index 0 is stored as reason id 1.
            Assert.Equal(1L, Task(s, 1006).NotDeliveredReason_Id);
            // In ticked-row mode, SIP-1006's row then turns the pink not-delivered colour.
            if (selective == 1)
                Assert.Equal(Color.FromHex("#f7bcbc"), Rows<TaskModel>("ListViewProducts")[0].BackColor);
        }

        [Theory]
        [InlineData(0, "13", "\"Teslim miktarı sipariş miktarından fazla olamaz!\"", "> SkuDetailEditPage")]
        [InlineData(0, "10", "eksik teslim sebebi seçiniz!", "Müşteri eksik kabul etti] (Eksik ürün teslim nedeni seçiniz)")]
        [InlineData(0, "", "eksik teslim sebebi seçiniz!", "Müşteri eksik kabul etti] (Eksik ürün teslim nedeni seçiniz)")]   // a cleared field reads as 0
        [InlineData(1, "10", "eksik teslim alma sebebi seçiniz!", "Fazla ürün verildi] (Eksik ürün toplama nedeni seçiniz)")]
        [InlineData(1, "13", "fazla teslim alma sebebi seçiniz!", "Fazla ürün verildi] (Fazla ürün toplama nedeni seçiniz)")]
        public void QuantityOffTheOrderAsksForAReasonByOperationType(byte operation, string quantity, string alert, string next)
        {
            using var s = OpenStop("SIP-1006", db => db.WorkOrders.First(w => w.Id == 102).OperationType = operation);
            s.Run("select ListViewProducts 0");
            s.Run("select ListViewSkus 0");
            s.Run("type EntryMiktar " + quantity);
            // Case trace: in distribution, 13 over 12 is refused and the edit page stays open,
            // while 10 or an empty field (read as 0) is short and opens the missing-reason picker.
            // In collection, 10 asks for a shortage reason and 13 for an excess reason.
            Assert.Contains(alert, s.Run("tap ButtonSkuEditDelivery"));
            Assert.Contains(next, s.Run("ok"));
            // The entered amount is not saved while the reason is still pending.
            Assert.Equal(0m, Task(s, 1006).TaskDetails[0].Teslim_miktar);
        }
    }
}
