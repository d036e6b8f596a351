/*
 * Posts the Notification read from the NOTIFICATION extra, using the id read from NOTIFICATION_ID.
 * The sender must store both under these keys; a missing id becomes 0.
 */
using Android.App;
using Android.Content;

namespace FenbeVel.FitMate.Forms.Droid
{
    // posts the notification that an alarm carries (the 7-day reminder)
    [BroadcastReceiver(Enabled = true)]
    public class NotifBroadcastReceiver : BroadcastReceiver
    {
        public const string NOTIFICATION_ID = "notification_id";
        public const string NOTIFICATION = "notification";

        public override void OnReceive(Context context, Intent intent)
        {
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(intent.GetIntExtra(NOTIFICATION_ID, 0), (Notification)intent.GetParcelableExtra(NOTIFICATION));
        }
    }
}
