/*
 * Implements the Android platform hooks: opening the app details and Wi-Fi settings, reading the
 * package version, queuing a background sync, and converting a Forms view to screen coordinates.
 * Here the health-access check does nothing, privacy consent is never required, and presenting the
 * consent form completes at once.
 */
using System;
using Android.Content;
using Android.Content.PM;
using AndroidX.Work;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class PlatformSpecificService : APlatformSpecificService
    {
        public override void CheckHealthKitAccess() { }

        public override void OpenAppSettings()
        {
            var intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Intent.CategoryDefault);
            // The package URI points the details screen at this app.
            intent.SetData(global::Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
        }

        public override void OpenNetworkSettings()
        {
            var intent = new Intent(global::Android.Provider.Settings.ActionWifiSettings);
            intent.SetFlags(ActivityFlags.NewTask);
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
        }

        public override string GetCustomerBuildNumber()
        {
            // The base-class prefix is put in front of the package VersionName.
            return GetPrefix() + Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
        }

        public override int GetInternalBuildNumber()
        {
            return Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionCode;
        }

        /// <summary>
        /// Queues a one-time BackgroundSyncWorker that WorkManager holds until a network connection
        /// exists; each call adds another job.
        /// </summary>
        public override void PerformBackgroundSync()
        {
            var constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected)
                .Build();

            var myJob = OneTimeWorkRequest.Builder.From<BackgroundSyncWorker>()
                .SetConstraints(constraints)
                .Build();

            WorkManager
                .Instance
                .Enqueue(myJob);
        }

        /// <summary>
        /// Returns the view's top-left screen position in density-independent units, or (-1, -1)
        /// when the view has no renderer or native view; for example, pixels (300, 600) at density
        /// 2.0 give (150, 300).
        /// </summary>
        public override (double x, double y) GetAbsCoordinate(View v)
        {
            var nativeView = Xamarin.Forms.Platform.Android.Platform.GetRenderer(v)?.View;

            if (nativeView == null) {
                return (-1, -1);
            }
            int[] location = new int[2];
            nativeView.GetLocationOnScreen(location);

            var density = nativeView.Context.Resources.DisplayMetrics.Density;
            return (location[0]/density, location[1]/density);
        }

        public override System.Threading.Tasks.Task PresentPrivacyConsentForm()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override bool IsPrivacyConsentRequired()
        {
            return false;
        }
    }
}
