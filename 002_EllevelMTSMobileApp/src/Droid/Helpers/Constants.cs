/*
 * Fixed name and connection string that identify the Azure notification hub the app connects to.
 */
namespace Ellevel.MTS.MobileApp.Droid.Helpers
{
    public static class Constants
    {
        public const string NotificationHubName = "EllevelMTSNotificationHub";
        public const string ListenConnectionString = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<LISTEN_SHARED_ACCESS_KEY>";
    }
}
