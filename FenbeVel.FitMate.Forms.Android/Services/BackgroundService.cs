/*
 * Starts and stops the Android background service around the base-class Start and Stop logic, and
 * shows or clears the workout notification through the inherited notification service.
 */
using Android.App;
using Android.Content;
using FenbeVel.FitMate.Forms.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class BackgroundService : ABackgroundService
    {
        public override void SetScreenTimeOutDisable()
        {

        }

        public override void Start()
        {
            base.Start();

            var intent = new Intent(Application.Context, typeof(AndroidBackgroundService));
            Application.Context.StartService(intent);
            notificationService.SetNotification();
        }

        public override void Stop(bool manual = false)
        {
            base.Stop(manual);

            var intent = new Intent(Application.Context, typeof(AndroidBackgroundService));
            Application.Context.StopService(intent);
            // A stop that is not manual leaves the workout notification on screen; only a manual
            // stop removes it.
            if (manual) {
                notificationService.ClearNotification();
            }
        }
    }
}
