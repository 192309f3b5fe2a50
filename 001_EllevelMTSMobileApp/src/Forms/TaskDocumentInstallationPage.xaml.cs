/*
 * Lets the user attach a photo to a task, either picked from the gallery or taken with the camera,
 * and uploads it as a document of the type chosen by the tapped button. The task and a system
 * parameter are loaded in the background when the page is built. A button tap checks that the task
 * has loaded, asks for the source, checks permissions, may ask for a number, resizes the image to
 * JPEG and sends it as Base64 through DocumentsService. After every finished upload attempt the
 * page pops two pages and opens TaskDocumentsPage for the task and its related tasks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ellevel.MTS.MobileApp.Codes.Services;
using Ellevel.MTS.MobileApp.Codes.Models;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using System.IO;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Xamarin.Essentials;
using Ellevel.MobileApp.Netstandard.Codes.Services;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDocumentInstallationPage : ContentPage
    {
        private TasksService _service = new TasksService();

        private SysParameterService _paramservice = new SysParameterService();

        private DocumentsService _documentsService = new DocumentsService();
        /// <summary>
        /// Key passed to the parameter service; the value it returns decides prm_IrsaliyeNoSor.
        /// </summary>
        private string prmKod = "001";
        /// <summary>
        /// Equal to 1 means type-2 uploads ask for a number first; it stays 0 if the parameter is
        /// missing or loading fails, so no prompt appears.
        /// </summary>
        private int prm_IrsaliyeNoSor;
        private TaskModel _taskModel = null;

        private long _workOrderId;
        private long _taskId;

        public TaskDocumentInstallationPage(long workOrderId, long taskId)
        {
            InitializeComponent();
            // LoadPage is async void, so the constructor returns before the task is fetched;
            // _taskModel stays null until Find completes, which is why the upload handler checks
            // it for null.
            LoadPage(workOrderId, taskId);
            _workOrderId = workOrderId;
            _taskId = taskId;
        }
        /// <summary>
        /// Fetches the task, makes it the binding context for the XAML, then reads the parameter;
        /// any exception from either call is only shown in an alert.
        /// </summary>
        private async void LoadPage(long workOrderId, long taskId)
        {
            try
            {
                _taskModel = await _service.Find(workOrderId, taskId);
                BindingContext = _taskModel;
                var prm = await _paramservice.Get(prmKod);
                // A missing parameter leaves the prompt flag at its default of 0.
                if (prm != null)
                {
                    prm_IrsaliyeNoSor = prm.parametre_deger;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("HATA", ex.Message, "Tamam");
            }

        }
        /// <summary>
        /// Copies the stream in 16 KB chunks until Read returns 0; an empty stream gives an empty
        /// array, and the input stream is not disposed.
        /// </summary>
        public byte[] ConvertStreamToByteArray(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Click handler shared by the document buttons: the button's ClassId picks the document
        /// type, then the user picks gallery or camera and the matching upload path runs.
        /// </summary>
        private async void LoadDocumentButtonClicked(object sender, EventArgs e)
        {
            // Dokuman model olusturmada type secimi
            var documentModel = new DocumentModel();

            // An unknown ClassId leaves Type as the new DocumentModel set it.
            switch ((sender as Button).ClassId as string)
            {
                case "HasarTutanaklari":
                    documentModel.Type = 0;
                    break;
                case "MalTeslimatBolgesi":
                    documentModel.Type = 1;
                    break;
                case "SevkIrsaliyesi":
                    documentModel.Type = 2;
                    break;
                default:
                    break;
            }

            // Task model'in null kontrolu
            if (_taskModel == null)
            {
                await DisplayAlert("UYARI", "Görev modeli bulunamadı.", "Tamam");
                return;
            }

            // The main task id comes first, followed by each related task id, and the list is
            // passed on for the documents page opened after upload.
            var taskIds = new List<long> { _taskModel.Id };
            taskIds.AddRange(_taskModel.RelatedTasks.Select(rt => rt.Id));

            var choice = await DisplayActionSheet("Doküman Yükle", "Galeriden Seç", "Fotoğraf Çek");

            // Exceptions from either path, including permission and upload failures, end in a
            // warning alert and no navigation.
            try
            {
                switch (choice)
                {
                    case "Galeriden Seç":
                        await SelectPhotoFromGallery(documentModel, taskIds);
                        break;
                    case "Fotoğraf Çek":
                        await TakePhotoFromCamera(documentModel, taskIds);
                        break;
                    // Any other sheet result, such as a dismissal, ends the handler without
                    // uploading.
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("UYARI", $"Hata oluştu: {ex.Message}", "Tamam");
                return;
            }
        }

        /// <summary>
        /// Checks media permission and picker support, lets the user pick a photo, may prompt for a
        /// number, then uploads the resized image; a cancelled pick or prompt stops silently before
        /// upload.
        /// </summary>
        private async Task SelectPhotoFromGallery(DocumentModel documentModel, List<long> taskIds)
        {
            if (!await CheckAndRequestMediaPermission())
            {
                return;
            }

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("UYARI", "Cihazınızın kamerası aktif değil!", "Tamam");
                return;
            }

            using var filePickPhoto = await CrossMedia.Current.PickPhotoAsync();

            if (filePickPhoto == null) return;

            var irsaliyeNo = await PromptIrsaliyeNo(documentModel);
            // Null means the prompt was cancelled or left empty; an empty string means no prompt
            // was needed.
            if (irsaliyeNo == null)
            {
                return; // User cancelled
            }

            DocumentModel item;
            using (var stream = filePickPhoto.GetStream())
            using (var memoryStream = new MemoryStream())
            {
                // The picked stream is decoded directly; the result is 720x576 for landscape and
                // 576x720 otherwise.
                byte[] image = ResizeImageByOrientation(stream, 576, 720);

                // Names follow yyyyMMdd_HHmmss_<task No>_<type>.jpg, so a type-2 upload for task
                // No "A7" ends in "_A7_2.jpg".
                string fileName = $"{DateTime.Now:yyyyMMdd_HHmmss}_{_taskModel.No}_{documentModel.Type}.jpg"; // Dosya Adı

                var service = new DocumentsService();
                // The document is created against the main task id only; related tasks are used
                // just for the page opened afterwards.
                item = await service.Create(_taskModel.Id, new DocumentModel { Base64StringImage = Convert.ToBase64String(image), Type = documentModel.Type, Name = fileName, DocNumber = irsaliyeNo });
            }

            await FinalizeUpload(item, taskIds);
        }

        /// <summary>
        /// Same flow as the gallery path, but uses camera permission and takes a photo that the
        /// plugin also saves to the album.
        /// </summary>
        private async Task TakePhotoFromCamera(DocumentModel documentModel, List<long> taskIds)
        {
            if (!await CheckAndRequestCameraPermissions())
            {
                return;
            }

            // The media plugin is initialized before its camera flags are read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("UYARI", "Cihazınızın kamerası aktif değil!", "Tamam");
                return;
            }

            // The plugin already shrinks and compresses the photo; ResizeImageByOrientation then
            // sets its final size.
            var mediaOptions = new StoreCameraMediaOptions
            {
                Directory = App.AppName,
                Name = DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss") + ".jpg",
                DefaultCamera = CameraDevice.Rear,
                SaveToAlbum = true,
                PhotoSize = PhotoSize.Small,
                CustomPhotoSize = 50,
                CompressionQuality = 25
            };

            using var fileTakePhoto = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

            if (fileTakePhoto == null) return;

            string irsaliyeNo = await PromptIrsaliyeNo(documentModel);
            if (irsaliyeNo == null)
            {
                return; // User cancelled
            }

            DocumentModel item;
            using (var memoryStream = new MemoryStream())
            {
                using Stream stream = fileTakePhoto.GetStream();
                if (stream == null)
                {
                    await DisplayAlert("UYARI", "Fotoğraf verisi okunamadı.", "Tamam");
                    return;
                }

                // The camera stream is copied into memory and rewound to position 0; without the
                // rewind the decoder would start at the end and find no data.
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0;

                byte[] image = ResizeImageByOrientation(memoryStream, 576, 720);

                string fileName = $"{DateTime.Now:yyyyMMdd_HHmmss}_{_taskModel.No}_{documentModel.Type}.jpg"; // Dosya Adı

                item = await _documentsService.Create(_taskModel.Id, new DocumentModel { Base64StringImage = Convert.ToBase64String(image), Type = documentModel.Type, Name = fileName, DocNumber = irsaliyeNo });
            }

            await FinalizeUpload(item, taskIds);
        }

        /// <summary>
        /// Returns an empty string when no number is needed, the entered text when one is given, or
        /// null after an alert when the prompt is cancelled or left empty.
        /// </summary>
        private async Task<string> PromptIrsaliyeNo(DocumentModel documentModel)
        {
            string irsaliyeNo = string.Empty;

            // Only type 2 (the button with ClassId SevkIrsaliyesi) is asked, and only when the
            // loaded parameter is exactly 1.
            if (prm_IrsaliyeNoSor == 1 && (documentModel.Type == 2))
            {
                irsaliyeNo = await DisplayPromptAsync("İrsaliye No Giriş", "İrsaliye No giriniz :", "Tamam", "Vazgeç", null, -1, Keyboard.Text, "");

                if (string.IsNullOrEmpty(irsaliyeNo))
                {
                    await DisplayAlert("UYARI", "İrsaliye No girilmedi, işlem iptal edildi.", "Tamam");
                    return null;
                }
            }
            return irsaliyeNo;
        }

        /// <summary>
        /// Reports success when the service returned a model and failure on null, then navigates in
        /// either case.
        /// </summary>
        private async Task FinalizeUpload(DocumentModel item, List<long> taskIds)
        {
            if (item != null)
            {
                await DisplayAlert("BILGI", "Doküman başarılı bir şekilde yüklendi.", "Tamam");
            }
            else
            {
                await DisplayAlert("BILGI", "Doküman yüklenemedi.", "Tamam");
            }

            // Runs on the UI thread: two PopAsync calls remove this page and the page below it,
            // and then the documents page for all task ids is pushed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
                await Navigation.PopAsync();
                await Navigation.PushAsync(new TaskDocumentsPage(taskIds));
            });
        }

        /// <summary>
        /// Resizes to a fixed frame by orientation, without keeping the aspect ratio: a 4000x3000
        /// photo becomes 720x576, and a 3000x4000 or square photo becomes 576x720.
        /// </summary>
        private byte[] ResizeImageByOrientation(Stream input, int width, int height)
        {
            using (var inputStream = SKBitmap.Decode(input))
            {
                var widthResult = 0;
                var heightResult = 0;

                // Dikey / Yatay resim duzenlemesi
                if (inputStream.Width > inputStream.Height)
                {
                    heightResult = height;
                    widthResult = width;
                }
                else
                {
                    heightResult = width;
                    widthResult = height;
                }

                // SKImageInfo takes width then height, so heightResult here is the output width;
                // the bitmap is scaled with low filter quality and encoded as JPEG at quality 25.
                using (var scaled = inputStream.Resize(new SKImageInfo(heightResult, widthResult), SKFilterQuality.Low))
                using (var image = SKImage.FromBitmap(scaled))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 25))
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// Checks the storage-read permission and asks for it only when it is not granted; the
        /// result is true only when it ends up granted.
        /// </summary>
        private async Task<bool> CheckAndRequestStoragePermission()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
            {
                status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.StorageRead>();
            }
            return status == PermissionStatus.Granted;
        }

        private async Task<bool> CheckAndRequestMediaPermission()
        {
            // DeviceInfo.Version.Major is the OS major version; from 13 on, the media permission
            // is checked, and on earlier versions storage-read permission is checked instead.
            if (DeviceInfo.Version.Major >= 13) // Android 13 (Tiramisu)
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Media>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Media>();
                }
                return status == PermissionStatus.Granted;
            }
            else
            {
                return await CheckAndRequestStoragePermission();
            }
        }

        /// <summary>
        /// Returns true at once when the camera permission is already granted; otherwise it asks
        /// for it and shows an alert and returns false when it is refused.
        /// </summary>
        public async Task<bool> CheckAndRequestCameraPermissions()
        {
            var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Camera });
                // The request result is looked up by permission, and only the camera entry decides
                // the outcome.
                var status = results[Plugin.Permissions.Abstractions.Permission.Camera];

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await DisplayAlert("UYARI", "Kamera izni verilmedi!", "Tamam");
                    return false;
                }
            }
            return true;
        }
    }
}
