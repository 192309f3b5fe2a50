// Stand-in of Xamarin.Essentials' Platform: the activity given at start and the application context.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static Activity CurrentActivity { get; private set; }

        public static Android.Content.Context AppContext => Application.Context;
    }
}
