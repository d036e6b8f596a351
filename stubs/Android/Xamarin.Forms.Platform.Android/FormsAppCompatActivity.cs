// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Forms.Init: the activity that hosts the
// Forms application (its MainPage is what the device runner shows) and passes the activity's lifecycle on to it:
// the first start starts it, a pause puts it to sleep, the next resume wakes it.
using Android.App;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The runner's main-thread queue is Forms' platform here: nothing else to set up.
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started || application == null)
                return;
            started = true;
            application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!paused)
                return;
            paused = false;
            application?.SendResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }
    }
}
