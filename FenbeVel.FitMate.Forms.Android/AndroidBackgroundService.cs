/*
 * Starting this service starts the IBackgroundService thread, and destroying it stops that thread.
 * OnBind returns null, so nothing can bind to it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Droid
{
    // keeps the workout clock's loop running while the app is in the background
    [Service]
    public class AndroidBackgroundService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            DependencyService.Get<IBackgroundService>().StartThread();
            // Sticky asks Android to recreate the service if it is killed and to call this again,
            // which restarts the thread.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            DependencyService.Get<IBackgroundService>().StopThread();
            base.OnDestroy();
        }
    }
}
