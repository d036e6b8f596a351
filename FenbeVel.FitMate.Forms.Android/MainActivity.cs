/*
 * Starts the Android app. After the base activity is created, Xamarin.Essentials, Xamarin.Forms
 * and FFImageLoading are initialized, each app interface is registered with DependencyService
 * against its class, and only then is the Forms App loaded. OnPause and OnResume record in the
 * settings whether the app is in the background and start a save without waiting for it. The
 * activity is the launcher, runs single-top in portrait, and handles size and orientation changes
 * itself.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using FFImageLoading;
using FFImageLoading.Config;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.FitMate.Forms.Droid.Services;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FenbeVel.FitMate.Forms.Droid
{
    // the app's start: the libraries are set up, the services and repositories registered, then the Forms app is loaded
    [Activity(Label = "FitMate", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base activity must exist before the platform libraries are initialized with it.
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            ImageService.Instance.Initialize(new Configuration { Logger = new FFILSimpleLogger() });

            // DependencyService keeps one shared instance per registered interface, made on its
            // first Get. Every later Get, including the ones in SetInBackground and the background
            // service, therefore sees the same object.
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<ILocalStorageService, LocalStorageService>();
            DependencyService.Register<ISQLService, SQLService>();
            DependencyService.Register<ISettingsRepository, SettingsRepository>();
            DependencyService.Register<IWorkoutRepository, WorkoutRepository>();
            DependencyService.Register<IExerciseRepository, ExerciseRepository>();
            DependencyService.Register<IWorkoutHistoryRepository, WorkoutHistoryRepository>();
            DependencyService.Register<IExerciseHistoryRepository, ExerciseHistoryRepository>();
            DependencyService.Register<IShadowRepository, ShadowRepository>();
            DependencyService.Register<IClockStateService, ClockStateService>();
            DependencyService.Register<IBackgroundService, BackgroundService>();
            DependencyService.Register<INotificationService, NotificationService>();
            DependencyService.Register<IPlatformSpecificService, PlatformSpecificService>();
            DependencyService.Register<IToastService, ToastService>();
            DependencyService.Register<IWearService, WearService>();
            DependencyService.Register<IEmailService, EmailService>();
            DependencyService.Register<IAWSService, AWSService>();
            DependencyService.Register<IStravaService, StravaService>();
            DependencyService.Register<IPurchaseService, PurchaseService>();
            DependencyService.Register<ISpotifyService, SpotifyService>();
            DependencyService.Register<IFirebaseService, FirebaseService>();

            // Loaded last, so every service above is registered before the App and its pages can
            // ask for them.
            LoadApplication(new App());
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetInBackground(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetInBackground(false);
        }

        /// <summary>
        /// Sets the flag on the repository's Settings, which queues it as a pending row. It then
        /// starts a save that is not awaited, so the lifecycle call returns before the write ends.
        /// </summary>
        static void SetInBackground(bool isInBackground)
        {
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            settingsRepo.Get().IsInBackground = isInBackground;
            _ = settingsRepo.SaveSettingsAsync();
        }
    }
}
