/*
 * Implements ICloseApplication on Android by finishing the current activity and every activity
 * beneath it in its task.
 */
using Android.App;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Android.Helpers
{
    public class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            ((Activity)Xamarin.Forms.Forms.Context).FinishAffinity();
        }
    }
}
