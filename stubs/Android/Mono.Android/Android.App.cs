// Stand-in for Android.App (Mono.Android): the application context, activities and services with their lifecycle,
// notifications (printed "[notification] title: text"), pending intents and alarms (kept and printed when set; the
// device lets one go off, delivering its intent to its receiver).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Activity() => Looper.Main ??= System.Threading.SynchronizationContext.Current;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void OnBackPressed()
        {
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class Notification : Java.Lang.Object, IParcelable
    {
        internal string Title, Text;

        public class Builder : Java.Lang.Object
        {
            string title, text;

            public Builder(Context context)
            {
            }

            /// <summary>
            /// Only the title and text reach the notification; the other setters return the builder
            /// and drop their values, which Android keeps in the notification it builds.
            /// </summary>
            public virtual Notification Build() => new Notification { Title = title, Text = text };

            public virtual Builder SetAutoCancel(bool autoCancel) => this;

            public virtual Builder SetCategory(string category) => this;

            public virtual Builder SetChannelId(string channelId) => this;

            public virtual Builder SetColor(int argb) => this;

            public virtual Builder SetContentIntent(PendingIntent intent) => this;

            public virtual Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public virtual Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public virtual Builder SetDefaults(NotificationDefaults defaults) => this;

            public virtual Builder SetOngoing(bool ongoing) => this;

            public virtual Builder SetSmallIcon(int icon) => this;

            public virtual Builder SetVisibility(NotificationVisibility visibility) => this;
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    public class NotificationChannelGroup : Java.Lang.Object
    {
        public NotificationChannelGroup(string id, string name)
        {
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped here, and EnableLights, EnableVibration and SetSound
        /// below do nothing, unlike Android, which stores them in the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) => Id = id;

        internal string Id { get; }
        public virtual string Group { get; set; }

        public virtual void EnableLights(bool lights)
        {
        }

        public virtual void EnableVibration(bool vibration)
        {
        }

        public virtual void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public virtual void CreateNotificationChannelGroup(NotificationChannelGroup group)
        {
        }

        public virtual void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public virtual NotificationChannel GetNotificationChannel(string channelId) => channels.GetValueOrDefault(channelId);

        /// <summary>
        /// Notify and Cancel only print a line in this stub; Android posts or removes the
        /// notification with that id, while this Cancel ignores the id it is given.
        /// </summary>
        public virtual void Notify(int id, Notification notification) => Shown.Line("notification", notification.Title + ": " + notification.Text);

        public virtual void Cancel(int id) => Shown.Line("notification", "cleared");
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        internal int RequestCode;

        /// <summary>
        /// The flags are ignored in this stub, so CancelCurrent does not cancel an earlier pending
        /// intent as it does on Android, and GetActivity drops its request code, leaving it at
        /// zero.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent, RequestCode = requestCode };

        // the same pending intent: its request code and the component its intent names (not its extras)
        internal bool Matches(PendingIntent other) => RequestCode == other.RequestCode && Intent.ComponentType == other.Intent.ComponentType;
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    public class AlarmManager : Java.Lang.Object
    {
        readonly List<(long At, PendingIntent Operation)> alarms = new List<(long, PendingIntent)>();

        // a new alarm replaces the one set with the same pending intent
        public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            alarms.RemoveAll(alarm => alarm.Operation.Matches(operation));
            // Nothing goes off at triggerAtMillis and the alarm type is ignored: the alarm waits
            // until GoOff is called, whereas Android delivers it when its time comes.
            alarms.Add((triggerAtMillis, operation));
            var at = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).LocalDateTime;
            Shown.Line("alarm", "set for " + at.ToString("yyyy-MM-dd HH:mm") + " -> " + operation.Intent.ComponentType?.Name);
        }

        public virtual void Cancel(PendingIntent operation)
        {
            alarms.RemoveAll(alarm => alarm.Operation.Matches(operation));
            Shown.Line("alarm", "cancelled -> " + operation.Intent.ComponentType?.Name);
        }

        // The device: the alarm due first goes off as when its time comes, its intent delivered to the receiver it
        // names; false when no alarm is set.
        public static bool GoOff()
        {
            var manager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            if (manager.alarms.Count == 0)
                return false;
            var alarm = manager.alarms.OrderBy(a => a.At).First();
            manager.alarms.Remove(alarm);
            Shown.Line("alarm", "went off -> " + alarm.Operation.Intent.ComponentType?.Name);
            var receiver = (BroadcastReceiver)Activator.CreateInstance(alarm.Operation.Intent.ComponentType);
            receiver.OnReceive(Application.Context, alarm.Operation.Intent);
            return true;
        }
    }
}
