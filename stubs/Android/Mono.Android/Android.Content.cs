// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): the device's contexts,
// intents, services started by intent, the installed package and its resources.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
        {
            { AlarmService, new AlarmManager() },
            { AudioService, new AudioManager() },
            { NotificationService, new NotificationManager() },
            { VibratorService, new Vibrator() }
        };
        static readonly Dictionary<Type, Service> runningServices = new Dictionary<Type, Service>();
        static readonly PackageManager packageManager = new PackageManager();
        static readonly Resources resources = new Resources();
        static int startId;

        public virtual Context ApplicationContext => Application.Context;
        public virtual PackageManager PackageManager => packageManager;
        public virtual string PackageName => PackageManager.Installed.PackageName;
        public virtual Resources Resources => resources;

        public virtual Java.Lang.Object GetSystemService(string name) => systemServices.GetValueOrDefault(name);

        /// <summary>
        /// Only prints the intent's action, or else its component class, and its data. Nothing is
        /// launched, and an intent no app handles does not throw ActivityNotFoundException as it
        /// does on Android.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Shown.Line("intent", (intent.Action ?? intent.ComponentType?.FullName) + " " + intent.Data);

        public virtual ComponentName StartService(Intent service)
        {
            Looper.Post(() =>
            {
                if (!runningServices.TryGetValue(service.ComponentType, out var running))
                {
                    running = (Service)Activator.CreateInstance(service.ComponentType);
                    runningServices[service.ComponentType] = running;
                    running.OnCreate();
                }
                running.OnStartCommand(service, 0, ++startId);
            });
            // Gives an empty ComponentName, where Android returns the started service's component
            // name.
            return new ComponentName();
        }

        // The app's process ends: the services it started are destroyed with it.
        public static void DestroyServices()
        {
            foreach (var service in runningServices.Values.ToList())
                service.OnDestroy();
            runningServices.Clear();
        }

        public virtual bool StopService(Intent name)
        {
            var running = runningServices.ContainsKey(name.ComponentType);
            Looper.Post(() =>
            {
                if (runningServices.Remove(name.ComponentType, out var service))
                    service.OnDestroy();
            });
            return running;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) => Action = action;

        /// <summary>
        /// The package context is ignored, where Android's Intent uses it with the type to build
        /// the target component.
        /// </summary>
        public Intent(Context packageContext, Type type) => ComponentType = type;

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        internal Type ComponentType { get; }

        /// <summary>
        /// The category is dropped, where Android's Intent keeps it; SetFlags and AddFlags below
        /// drop their flags the same way.
        /// </summary>
        public Intent AddCategory(string category) => this;

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        /// <summary>
        /// An extra of another type throws InvalidCastException here, where Android returns the
        /// default value.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) ? (int)value : defaultValue;

        public IParcelable GetParcelableExtra(string name) => extras.GetValueOrDefault(name) as IParcelable;

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        // The app's installed package; the runner may set another version (an update installed).
        public static PackageInfo Installed { get; set; } = new PackageInfo { PackageName = "com.fenbevel.fitmate", VersionName = "1.0", VersionCode = 1 };

        /// <summary>
        /// Any package name gives the installed package here and the flags are ignored; Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Installed;

        // No other app is installed on this device.
        public virtual Intent GetLaunchIntentForPackage(string packageName) => null;
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 1 };

        // Finds the id in the app's Resource class (named by its [assembly: ResourceDesigner]): Resource.Raw.Set -> "set".
        public virtual string GetResourceEntryName(int resid)
        {
            var field = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(ResourceDesignerAttribute), false).Select(d => a.GetType(((ResourceDesignerAttribute)d).FullName)))
                .SelectMany(t => t?.GetNestedTypes() ?? Type.EmptyTypes)
                .SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == resid);
            // An unknown id throws ArgumentException here, where Android throws
            // Resources.NotFoundException.
            return field?.Name.ToLowerInvariant() ?? throw new ArgumentException("Resource ID #0x" + resid.ToString("x"));
        }
    }
}
