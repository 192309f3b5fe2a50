// Stand-in of the scanner view and page: no camera; the phone hands each code it "reads" to the
// view on screen through RaiseScanResult, as a ZXing.Result.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public void RaiseScanResult(Result result)
        {
            if (IsScanning)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingScannerPage : ContentPage
    {
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application application)
        {
        }
    }
}
