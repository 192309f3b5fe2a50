/*
 * Hosts the Xamarin.Forms app on Android and wires up platform services before the shared App
 * loads. OnCreate sets the tab and toolbar layouts, initializes Essentials, and schedules a
 * repeating alarm that starts PeriodicLocationService. It then starts the notification hub, media,
 * Forms, maps and popups, and registers Android implementations with DependencyService. Next it
 * starts App Center, stores the install id in Settings, initializes the barcode scanner and loads
 * App. OnStart asks for location, storage and camera permissions not yet granted, and the back
 * button goes through the popup library first.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Services;
using Ellevel.MTS.MobileApp.Helpers;
using Ellevel.MTS.MobileApp.Android.Helpers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using Plugin.Media;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;
using System;

using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Util;
using Android.OS;
using WindowsAzure.Messaging.NotificationHubs;
using Ellevel.MTS.MobileApp.Droid.Helpers;

namespace Ellevel.MTS.MobileApp.Droid
{
    [Activity(Label = "Ellevel.MobileApp",
        Exported = false,
        Icon = "@drawable/icon",
        Theme = "@style/MainTheme",
         ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        LaunchMode = LaunchMode.SingleTop,
        MainLauncher = false)]
    public class MainActivity : FormsAppCompatActivity
    {
        internal static readonly string CHANNEL_ID = "my_notification_channel";

        protected override void OnCreate(Bundle bundle)
        {
            // Both layout ids must be set before base.OnCreate, which builds the tab bar and
            // toolbar from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Essentials needs this activity so that Platform.AppContext and
            // Platform.CurrentActivity, used by BackgroundTask, are available.
            Xamarin.Essentials.Platform.Init(this, bundle);
            // =======================AZURE===========================

            Intent alarmIntent = new Intent(ApplicationContext, typeof(PeriodicLocationService));
            AlarmManager manager = (AlarmManager)ApplicationContext.GetSystemService(Context.AlarmService);

            // The same service intent with request code 0 yields the same PendingIntent, so each
            // OnCreate replaces this alarm rather than adding another.
            PendingIntent pending = PendingIntent.GetService(ApplicationContext, 0, new Intent(alarmIntent), PendingIntentFlags.Immutable);

            // With ElapsedRealtimeWakeup and a trigger time of 0, the first alarm is already due
            // and fires at once. Later alarms follow every 1000 * 60 * 20 = 1,200,000 ms, that is
            // 20 minutes, and can wake the device.
            manager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, 0, 1000 * 60 * 20, pending);


            NotificationHub.SetListener(new AzureListener());
            NotificationHub.Start(this.Application, "YOUR_NOTIFICATION_HUB_NAME", "Endpoint=sb://your-namespace.servicebus.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY");
            // ========================================================

            CrossMedia.Current.Initialize();

            // Forms is initialized here, before the DependencyService registrations and
            // LoadApplication that depend on it.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);

            Popup.Init(this);

            // Registration lets shared code resolve these Android implementations through
            // DependencyService.Get, for example CloseApplication for ICloseApplication.
            Xamarin.Forms.DependencyService.Register<CloseApplication>();
            Xamarin.Forms.DependencyService.Register<VersionAndBuild_Android>();
            Xamarin.Forms.DependencyService.Register<TokenService>();
            Xamarin.Forms.DependencyService.Register<LogService>();

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes), typeof(Push));
            Guid? _appCenterDeviceId;
            _appCenterDeviceId = AppCenter.GetInstallIdAsync().Result;

            Log.Debug("Device ID", _appCenterDeviceId.ToString());

            // Settings.DeviceId keeps the string that Serialization produces from the install id's
            // text form.
            Settings.DeviceId = Serialization.Instance.SerializeToString(_appCenterDeviceId.ToString());

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            // App is loaded last so it starts with every platform service above already in place.
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Plugin.Permissions gets every result first so its pending permission requests can
            // complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Codes 1001 to 1003 pass a Turkish label for media files, storage or camera to the
            // shared handler.
            switch (requestCode)
            {
                case 1001:
                    // Medya dosyalarına erişim izni sonucu
                    HandlePermissionsResult(permissions, grantResults, "medya dosyaları");
                    break;
                case 1002:
                    // Depolama izni sonucu
                    HandlePermissionsResult(permissions, grantResults, "depolama");
                    break;
                case 1003:
                    // Kamera izni sonucu
                    HandlePermissionsResult(permissions, grantResults, "kamera");
                    break;
            }
        }

        private void HandlePermissionsResult(string[] permissions, [GeneratedEnum] Permission[] grantResults, string izinTipi)
        {
            // grantResults is read at the same index as permissions, so both arrays must have the
            // same length.
            for (int i = 0; i < permissions.Length; i++)
            {
                if (grantResults[i] == Permission.Granted)
                {
                    // İzin verildi
                }
                else
                {
                    // İzin reddedildi
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            //Konum izinleri için             
            if (ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.AccessFineLocation) != (int)Permission.Granted)
            {
                // A missing fine location permission triggers a request for both coarse and fine
                // location under request code 0.
                ActivityCompat.RequestPermissions(this, new string[] { global::Android.Manifest.Permission.AccessCoarseLocation, global::Android.Manifest.Permission.AccessFineLocation }, 0);
            }
            //Depolama izinleri için
            if (ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.ReadExternalStorage) != (int)Permission.Granted
                || ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.WriteExternalStorage) != (int)Permission.Granted)
            {
                // Storage is requested with code 1 when either the read or the write permission is
                // missing; camera follows with code 2.
                ActivityCompat.RequestPermissions(this, new string[] { global::Android.Manifest.Permission.ReadExternalStorage, global::Android.Manifest.Permission.WriteExternalStorage }, 1);
            }
            //Kamera izinleri için
            if (ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.Camera) != (int)Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { global::Android.Manifest.Permission.Camera }, 2);
            }
        }

        /// <summary>
        /// The popup library gets the press before the activity's default back handling.
        /// </summary>
        public override void OnBackPressed()
        {
            // Popupu kapatmak için bunu etkinleştirin: 
            if (Rg.Plugins.Popup.Popup.SendBackPressed(() => { base.OnBackPressed(); }))
            {
                // MyPopupPage kapatılmış olsaydı burada yapmak istediğiniz şey bu !!!!!!                
            }
            else if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // SendBackPressed returns false only with no popup open, after the normal back has
                // run; a popup is popped here only if one is open by then.
                PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
