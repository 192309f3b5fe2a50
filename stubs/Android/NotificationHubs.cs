// Stand-in of the Notification Hubs client: keeps the listener the app registers; the phone's
// `push TITLE|BODY` hands it a message (StandIn.PushMessages.Deliver).
using Android.App;
using Android.Content;

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        string Title { get; }
        string Body { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public static class NotificationHub
    {
        internal static INotificationListener Listener { get; private set; }

        public static void SetListener(INotificationListener listener)
        {
            Listener = listener;
        }

        public static void Start(Application application, string hubName, string connectionString)
        {
        }
    }
}

namespace StandIn
{
    using WindowsAzure.Messaging.NotificationHubs;

    public static class PushMessages
    {
        sealed class Message : INotificationMessage
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }

        /// <summary>A push message arrives: handed to the listener the app gave the hub.</summary>
        public static void Deliver(string title, string body)
        {
            if (NotificationHub.Listener == null)
                Phone.Print("push: no listener");
            else
                NotificationHub.Listener.OnPushNotificationReceived(global::Android.App.Application.Context, new Message { Title = title, Body = body });
        }
    }
}
