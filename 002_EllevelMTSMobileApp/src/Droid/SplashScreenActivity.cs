/*
 * Launcher entry that shows the splash theme and then starts MainActivity; NoHistory keeps it out
 * of the back stack.
 */
using Android.App;
using Android.OS;

namespace Ellevel.MTS.MobileApp.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
