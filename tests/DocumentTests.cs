/*
 * Drives the app through a PhoneSession's text commands and checks the stop's document screens by
 * asserting on the printed screen text and on the back end's Documents table. Each test signs in
 * and opens a stop through OpenStop, or goes on to an upload page through OpenUploadPage. Some
 * tests first change the database or a system parameter (001, 004 or 005) before the pages load.
 * Picture writes a real JPEG into the phone's data folder, and the "photo" command then names it.
 * Docs and SetParameter take the Db lock because the back end started by PhoneSession works on the
 * same Db object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using StubApi;
using Xunit;

namespace Ellevel.MTS.Tests
{
    /// <summary>Documents of a stop (issue 7): the document list, photo upload from the gallery or
    /// the camera, the waybill-number prompt (001), resize/re-encode, counts and a refused upload.
    /// Driver 1 on vehicle 1; order 102 is in progress, its stops 1006 and 1007 share an address.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// Signs in driver 1 on vehicle 1, selects row 1 of the active work orders and then row 0
        /// of its stops (rows count from 0, as the printed "0: Sip. No" rows show). It returns the
        /// screen of that stop, where the document and delivery buttons live.
        /// </summary>
        static string OpenStop(PhoneSession s)
        {
            s.StartSignedIn(1, 1);
            s.Run("select ListViewActiveWorkOrders 1");
            return s.Run("select ListViewTasks 0");
        }

        /// <summary>
        /// Goes on from the stop into its document list and opens row 0, the SIP-1006 upload page.
        /// The returned screen holds the instruction label that UploadsPictureFromGalleryOrCamera
        /// checks.
        /// </summary>
        static string OpenUploadPage(PhoneSession s)
        {
            OpenStop(s);
            s.Run("tap ButtonDocumentInstallation");
            return s.Run("select ListViewTaskDocuments 0");
        }

        /// <summary>A JPEG of the given size, written into the phone's data folder.</summary>
        static string Picture(PhoneSession s, int width, int height)
        {
            // The size is in the file name, so two pictures of different sizes in one session do
            // not overwrite each other; Dispose deletes DataDir and the files with it.
            var path = Path.Combine(s.DataDir, $"picture-{width}x{height}.jpg");
            using var bitmap = new SKBitmap(width, height);
            // Only size and format matter to the tests, so the bitmap is one flat colour; 90 is
            // the JPEG encoder's quality.
            bitmap.Erase(SKColors.SteelBlue);
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 90);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        static List<Document> Docs(PhoneSession s)
        {
            // Copies the list under the lock, so the assertions work on a snapshot rather than on
            // the list the back end adds to while serving uploads.
            lock (s.Db) return s.Db.Documents.ToList();
        }

        static void SetParameter(PhoneSession s, string code, int value)
        {
            // First throws if no parameter has this code, so a mistyped code fails the test
            // instead of leaving the seed value in force.
            lock (s.Db) s.Db.SysParameters.First(p => p.parametre_kod == code).parametre_deger = value;
        }

        /// <summary>
        /// Without the related-tasks box the list holds only stop 1006; ticking
        /// CheckboxUpdateTaskThird adds the stop that shares its address, giving 2 rows. Row 0 is
        /// SIP-1006 with 0 documents in both cases.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void StopButtonOpensDocumentListOfStopAndRelatedTasks(bool related, int rows)
        {
            using var s = new PhoneSession();
            OpenStop(s);
            if (related)
                s.Run("check CheckboxUpdateTaskThird");
            var screen = s.Run("tap ButtonDocumentInstallation");
            Assert.Contains("TaskDocumentsPage \"Görev Dokümanları\"", screen);
            Assert.Contains($"list ListViewTaskDocuments: {rows} rows", screen);
            Assert.Contains("0: Sip. No: SIP-1006 Standart | Firma: Yıldız Market | 0 belge", screen);
        }

        [Fact]
        public void SelectiveDeliveryListsTickedUndeliveredRowsOrAsksForThem()
        {
            using var s = new PhoneSession();
            // With 004 set to 1, the document button works only on tasks ticked on the stop page.
            SetParameter(s, "004", 1);
            // A delivered quantity on 1007's first detail row keeps 1007 out of the list, so
            // ticking all leaves one row, SIP-1006.
            lock (s.Db) s.Db.Tasks.First(t => t.Id == 1007).TaskDetails[0].Teslim_miktar = 1;
            OpenStop(s);
            // Nothing is ticked yet, so the tap gives the choose-tasks warning instead of opening
            // the page.
            Assert.Contains("\"Döküman Yüklenecek Görevleri seçiniz\"", s.Run("tap ButtonDocumentInstallation"));
            s.Run("ok");
            s.Run("check CheckboxUpdateTaskAll");
            var screen = s.Run("tap ButtonDocumentInstallation");
            Assert.Contains("list ListViewTaskDocuments: 1 rows", screen);
            Assert.Contains("0: Sip. No: SIP-1006 Standart", screen);
        }

        [Fact]
        public void PullAndToolbarReloadTheCounts()
        {
            using var s = new PhoneSession();
            OpenStop(s);
            s.Run("tap ButtonDocumentInstallation");
            // Add writes straight into the back end's table, so the count on screen changes only
            // when the page fetches again; Count + 1 keeps the Id unique for each call.
            void Add() { lock (s.Db) s.Db.Documents.Add(new Document { Id = s.Db.Documents.Count + 1, Task_Id = 1006, Type = 1, Name = "x.jpg", Base64StringImage = "AA==" }); }
            Add();
            // Pull-to-refresh reloads and shows 1; the toolbar icon then reloads again and shows
            // 2.
            Assert.Contains("SIP-1006 Standart | Firma: Yıldız Market | 1 belge", s.Run("refresh ListViewTaskDocuments"));
            Add();
            Assert.Contains("SIP-1006 Standart | Firma: Yıldız Market | 2 belge", s.Run("tap refresh_icon.png"));
        }

        /// <summary>
        /// The gallery row expects document type 0 and a READ_MEDIA_IMAGES permission request on
        /// its screen; the camera row expects type 1 and the upload page still on screen.
        /// </summary>
        [Theory]
        [InlineData("ButtonTakePhotoDamageRecords", "Galeriden Seç", 0, "permissions asked: android.permission.READ_MEDIA_IMAGES")]
        [InlineData("ButtonTakePhotoDeliveryArea", "Fotoğraf Çek", 1, "TaskDocumentInstallationPage")]
        public void UploadsPictureFromGalleryOrCamera(string button, string source, int type, string shown)
        {
            using var s = new PhoneSession();
            Assert.Contains("label: SIP-1006 Standart görev dokümanlarının fotoğrafını çekerek gönderiniz.", OpenUploadPage(s));
            s.Run("photo " + Picture(s, 1600, 1200));
            // Both buttons open the same sheet, with the camera choice as its destroy button and
            // the gallery as its cancel button.
            Assert.Contains("sheet: \"Doküman Yükle\" destroy [Fotoğraf Çek] cancel [Galeriden Seç]", s.Run("tap " + button));
            var screen = s.Run("choose " + source);
            Assert.Contains(shown, screen);
            Assert.Contains("alert: \"BILGI\" \"Doküman başarılı bir şekilde yüklendi.\"", screen);
            Assert.Contains("0: Sip. No: SIP-1006 Standart | Firma: Yıldız Market | 1 belge", s.Run("ok"));
            var doc = Assert.Single(Docs(s));
            Assert.Equal(1006, doc.Task_Id);
            Assert.Equal(type, doc.Type);
            // The stored name ends in the order number and the type, e.g. "_SIP-1006_1.jpg" for
            // the camera row.
            Assert.EndsWith($"_SIP-1006_{type}.jpg", doc.Name);
        }

        /// <summary>
        /// Choosing either source with no picture given, or dismissing the sheet with back while a
        /// picture is ready, ends on the upload page with no alert, prompt or sheet, and no
        /// document is stored.
        /// </summary>
        [Theory]
        [InlineData(false, "choose Galeriden Seç")]
        [InlineData(false, "choose Fotoğraf Çek")]
        [InlineData(true, "back")]
        public void ChoiceWithoutPictureOrDismissedSheetEndsQuietly(bool picture, string command)
        {
            using var s = new PhoneSession();
            OpenUploadPage(s);
            if (picture)
                s.Run("photo " + Picture(s, 1600, 1200));
            s.Run("tap ButtonTakePhotoDispatch");
            var screen = s.Run(command);
            Assert.Contains("TaskDocumentInstallationPage", screen);
            Assert.DoesNotContain("alert:", screen);
            Assert.DoesNotContain("prompt:", screen);
            Assert.DoesNotContain("sheet:", screen);
            Assert.Empty(Docs(s));
        }

        /// <summary>
        /// Landscape 1600x1200 arrives as 720x576 and portrait 1200x1600 as 576x720. The long side
        /// becomes 720 and the short side 576, so the picture is set to these sizes by orientation
        /// rather than scaled by one factor.
        /// </summary>
        [Theory]
        [InlineData(1600, 1200, 720, 576)]
        [InlineData(1200, 1600, 576, 720)]
        public void PictureIsResizedByOrientationAndSentAsJpeg(int width, int height, int sentWidth, int sentHeight)
        {
            using var s = new PhoneSession();
            OpenUploadPage(s);
            s.Run("photo " + Picture(s, width, height));
            s.Run("tap ButtonTakePhotoDeliveryArea");
            s.Run("choose Fotoğraf Çek");
            // Decodes the stored Base64 back to bytes; SKCodec reads the format and size from the
            // header, so the check needs no full decode.
            var bytes = Convert.FromBase64String(Assert.Single(Docs(s)).Base64StringImage);
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
            Assert.Equal((sentWidth, sentHeight), (codec.Info.Width, codec.Info.Height));
        }

        /// <summary>
        /// With 001 on, the waybill button asks for a number. "IRS-9" is stored, while a blank
        /// answer or cancel stops the upload (number null). With 001 off, or with the
        /// damage-records button, no prompt appears and DocNumber is stored as "".
        /// </summary>
        [Theory]
        [InlineData(1, "ButtonTakePhotoDispatch", "answer IRS-9", "IRS-9")]
        [InlineData(1, "ButtonTakePhotoDispatch", "answer ", null)]
        [InlineData(1, "ButtonTakePhotoDispatch", "cancel", null)]
        [InlineData(0, "ButtonTakePhotoDispatch", null, "")]
        [InlineData(1, "ButtonTakePhotoDamageRecords", null, "")]
        public void WaybillNumberIsAskedUnder001ForWaybillsOnly(int ask, string button, string reply, string number)
        {
            using var s = new PhoneSession();
            SetParameter(s, "001", ask);
            OpenUploadPage(s);
            s.Run("photo " + Picture(s, 1600, 1200));
            s.Run("tap " + button);
            var screen = s.Run("choose Galeriden Seç");
            // A null reply marks the rows where no prompt is expected; otherwise the prompt must
            // show and the reply answers it.
            if (reply == null)
                Assert.DoesNotContain("prompt:", screen);
            else
            {
                Assert.Contains("prompt: \"İrsaliye No Giriş\" \"İrsaliye No giriniz :\"", screen);
                screen = s.Run(reply);
            }
            if (number == null)
            {
                // A missing number calls off the whole upload with a warning, so no row is
                // written.
                Assert.Contains("alert: \"UYARI\" \"İrsaliye No girilmedi, işlem iptal edildi.\"", screen);
                Assert.Empty(Docs(s));
            }
            else
            {
                Assert.Contains("\"Doküman başarılı bir şekilde yüklendi.\"", screen);
                Assert.Equal(number, Assert.Single(Docs(s)).DocNumber);
            }
        }

        [Fact]
        public void RefusedUploadShowsFailure()
        {
            using var s = new PhoneSession();
            OpenUploadPage(s);
            lock (s.Db) s.Db.Drivers.First(d => d.Id == 1).Password = "9999";   // the Basic credentials no longer hold
            s.Run("photo " + Picture(s, 1600, 1200));
            s.Run("tap ButtonTakePhotoDamageRecords");
            // The refused request shows the failure alert, and no document is stored.
            Assert.Contains("alert: \"BILGI\" \"Doküman yüklenemedi.\"", s.Run("choose Fotoğraf Çek"));
            Assert.Empty(Docs(s));
            // After ok the list still counts 0 documents, so a failed upload leaves the count as
            // it was.
            Assert.Contains("SIP-1006 Standart | Firma: Yıldız Market | 0 belge", s.Run("ok"));
        }

        [Fact]
        public void UploadWithTheBackEndGoneShowsFailure()
        {
            using var s = new PhoneSession();
            OpenUploadPage(s);
            s.Run("photo " + Picture(s, 1600, 1200));
            s.Run("tap ButtonTakePhotoDamageRecords");
            // Stopped after the sheet is open and before the choice, so only the upload request
            // finds no service.
            s.StopBackend();
            Assert.Contains("alert: \"BILGI\" \"Doküman yüklenemedi.\"", s.Run("choose Fotoğraf Çek"));
        }

        [Fact]
        public void UploadedWaybillMeetsTheDocumentRequirement()
        {
            using var s = new PhoneSession();
            // With 005 set to 1, delivery is held back until the order has a waybill, so the first
            // delivery tap only gives the upload warning.
            SetParameter(s, "005", 1);
            OpenStop(s);
            Assert.Contains("\"SIP-1006 numaralı siparişe sevk irsaliyesi yükleyiniz!\"", s.Run("tap ButtonTaskDelivery"));
            s.Run("ok");
            s.Run("tap ButtonDocumentInstallation");
            s.Run("select ListViewTaskDocuments 0");
            s.Run("photo " + Picture(s, 1600, 1200));
            s.Run("tap ButtonTakePhotoDispatch");
            s.Run("choose Galeriden Seç");
            // Answers the waybill-number prompt, so the document is stored as a waybill with
            // number IRS-5.
            s.Run("answer IRS-5");
            s.Run("ok");
            // Back from the document list returns to the stop's detail page, where delivery is
            // tried again.
            Assert.Contains("TaskDetailSecondPage", s.Run("back"));
            s.Run("gps 40.9876 29.0265");   // at the stop, so the location check lets the delivery on
            Assert.Contains("DeliveryInformationSecondPage", s.Run("tap ButtonTaskDelivery"));
        }
    }
}
