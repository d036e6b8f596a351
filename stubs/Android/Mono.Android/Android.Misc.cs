// Stand-in for Android.Net.Uri, Android.Provider.Settings, Android.Util (Log, DisplayMetrics) and Android.Views.View
// (Mono.Android).
using Android.Content;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        string text;

        public static Uri Parse(string uriString) => new Uri { text = uriString };

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Util
{
    public static class Log
    {
        // The device log (logcat) is not the screen: it goes to the debug trace.
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
            return 0;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        // The text screen has no layout: every view sits at the origin.
        public virtual void GetLocationOnScreen(int[] outLocation)
        {
        }
    }
}
