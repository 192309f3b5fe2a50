// Stand-in of the AndroidX compat helpers the head calls: the notification builder and the
// permission check and request (the request goes to the phone, StandIn.Os).
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetShowWhen(bool show) => this;
            /// <summary>
            /// The icon, auto-cancel, timestamp and tap intent are dropped here; on Android, the
            /// content intent is sent when the notification is tapped.
            /// </summary>
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => _notification;
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            StandIn.Os.RequestPermissions(activity, permissions, requestCode);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)(StandIn.Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied);
        }
    }
}
