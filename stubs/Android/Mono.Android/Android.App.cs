// Stand-in for Android.App (Mono.Android): the application context, activities and services with their lifecycle,
// notifications (printed "[notification] title: text"), pending intents and alarms (printed when set).
using System;
using System.Collections.Generic;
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

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    public class AlarmManager : Java.Lang.Object
    {
        public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var at = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).LocalDateTime;
            Shown.Line("alarm", "set for " + at.ToString("yyyy-MM-dd HH:mm") + " -> " + operation.Intent.ComponentType?.Name);
        }

        public virtual void Cancel(PendingIntent operation) => Shown.Line("alarm", "cancelled -> " + operation.Intent.ComponentType?.Name);
    }
}
