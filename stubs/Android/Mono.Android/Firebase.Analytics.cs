// Stand-in for Firebase Analytics (Xamarin.Firebase.Analytics): no event leaves the device; each is printed to stderr.
using System;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => instance;

        public void LogEvent(string name, Android.OS.Bundle parameters) => Console.Error.WriteLine("[analytics] " + name);
    }
}
