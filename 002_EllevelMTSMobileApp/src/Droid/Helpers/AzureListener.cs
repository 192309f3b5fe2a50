/*
 * Turns each push message delivered by Azure Notification Hubs into a local Android notification
 * showing the message's title and body, posted on MainActivity's channel. Tapping the notification
 * opens MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using WindowsAzure.Messaging.NotificationHubs;

namespace Ellevel.MTS.MobileApp.Droid.Helpers
{
    public class AzureListener : Java.Lang.Object, INotificationListener
    {
        int messageId = 0;

        public void OnPushNotificationReceived(Context context, INotificationMessage message)
        {
            var ctx = global::Android.App.Application.Context;
            var intent = new Intent(ctx, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // OneShot lets this tap intent fire only once, and ClearTop brings an already running
            // MainActivity forward instead of stacking a new one.
            PendingIntent pending = PendingIntent.GetActivity(ctx, 0, intent, PendingIntentFlags.OneShot);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(ctx, MainActivity.CHANNEL_ID)
                .SetContentTitle(message.Title)
                .SetSmallIcon(Resource.Drawable.ikona_aplikasie)
                .SetContentText(message.Body)
                .SetAutoCancel(true)
                .SetShowWhen(false)
                .SetContentIntent(pending);

            var notificationManager = NotificationManager.FromContext(ctx);
            // A fixed id of 0 makes each new push replace the notification already shown rather
            // than add another.
            notificationManager.Notify(0, builder.Build());
        }
    }
}
