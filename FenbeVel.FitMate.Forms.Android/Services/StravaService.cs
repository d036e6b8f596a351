/*
 * Fills in the Android parts of the shared Strava base. The Strava app counts as installed when
 * the package manager has a launch intent for it, and Launch opens that intent as a new task from
 * the application context. Every GetHttpClient call returns a new HttpClient.
 */
using System.Net.Http;
using Android.Content;
using FenbeVel.FitMate.Forms.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    // Strava through the browser sign-in; the Strava app is used only where it is installed
    public class StravaService : AStravaService
    {
        private const string STRAVA_PACKAGE = "com.strava";

        protected override bool TryAuthByNativeApp() => false;

        protected override HttpClient GetHttpClient() => new HttpClient();

        public override bool IsInstalled() => Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(STRAVA_PACKAGE) != null;

        public override void Launch()
        {
            var intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(STRAVA_PACKAGE);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
