/*
 * Base view model for pages that sync with a remote service. It exposes sign-in, connectivity and
 * sync-progress state for binding, and it runs a sync in two stages. Sync clears the error and
 * marks syncing. It then awaits the workouts-and-exercises pass before the histories pass, and
 * both passes report through UpdateSyncProgress. At the end it raises LastSyncString on the main
 * thread. A static flag shared by every instance records whether "connected" was last broadcast,
 * so connectivity events send a message only when internet access is gained or lost.
 */
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using System;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public abstract class AServiceViewModel : ABaseViewModel
    {
        #region ctor
        /// <summary>
        /// Static and volatile, so one value is shared by all instances and read by connectivity
        /// callbacks. True means the last known state (broadcast or seeded) had internet access.
        /// </summary>
        private static volatile bool ConnectionNotified = false;

        /// <summary>
        /// Resolved once per instance through DependencyService and handed to both SyncUtil passes
        /// in Sync.
        /// </summary>
        protected readonly IAWSService awsService;

        public AServiceViewModel()
        {
            awsService = DependencyService.Get<IAWSService>();
            // Each new instance reseeds the shared flag from the current network state, so the
            // first event after construction is compared against that state.
            ConnectionNotified = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
            // Every instance adds its own handler. Because the flag is shared, the first handler
            // to run on a transition flips it and the later handlers see no change, so each
            // transition produces a single message.
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Current_ConnectivityChanged;
        }
        #endregion

        #region Properties
        public string SignInUser
        {
            // Read from the settings repository on every access; nothing is cached here.
            get => settingsRepo.Get().SignInUser;
        }

        public bool IsSignedOut
        {
            // A null, empty or whitespace-only SignInUser counts as signed out.
            get => string.IsNullOrWhiteSpace(SignInUser);
        }

        private string syncDescription;
        public string SyncDescription
        {
            get => syncDescription;
            set
            {
                if (syncDescription != value)
                {
                    syncDescription = value;
                    OnPropertyChanged(nameof(SyncDescription));
                }
            }
        }

        private double syncProgress;
        public double SyncProgress
        {
            get => syncProgress;
            set
            {
                if (syncProgress != value)
                {
                    syncProgress = value;
                    OnPropertyChanged(nameof(SyncProgress));
                }
            }
        }

        public string LastSyncString
        {
            get
            {
                var settings = settingsRepo.Get();
                // The signed-out case takes priority, so a signed-out user never sees a stale
                // last-sync time.
                if (IsSignedOut) return AppResources.NotSignIn;
                else if (!settings.LastSyncUTC.HasValue) return AppResources.LastSyncNever;
                // The stored UTC time is converted to local time and formatted with a fixed en-US
                // culture whatever the device culture is. Year, month and day are unpadded, and
                // the time is on a 12-hour clock with minutes and an AM/PM marker.
                return AppResources.LastSync + " " + settings.LastSyncUTC.Value.ToLocalTime().ToString("yyyy/M/d h:mm tt", CultureInfo.CreateSpecificCulture("en-US"));
            }
        }

        // Gets or sets a value indicating whether the application is currently synchronizing.
        private bool isSyncing;
        public bool IsSyncing
        {
            get => isSyncing;
            set
            {
                if (isSyncing != value)
                {
                    isSyncing = value;
                    OnPropertyChanged(nameof(IsSyncing));
                    // IsSyncButtonEnabled is derived from this value, so its change is raised as
                    // well.
                    OnPropertyChanged(nameof(IsSyncButtonEnabled));
                }
            }
        }

        private string verificationError;
        public string VerificationError
        {
            get => verificationError;
            set
            {
                if (verificationError != value)
                {
                    verificationError = value;
                    OnPropertyChanged(nameof(VerificationError));
                }
            }
        }

        protected bool isConnected;
        public virtual bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                    // The sync button's enabled state depends on connectivity, so bindings to it
                    // are refreshed too.
                    OnPropertyChanged(nameof(IsSyncButtonEnabled));
                }
            }
        }

        /// <summary>
        /// All three conditions must hold. Only the IsSyncing and IsConnected setters raise change
        /// notification for this property.
        /// </summary>
        public bool IsSyncButtonEnabled { get => !IsSignedOut && !IsSyncing && IsConnected; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Used as the progress callback for both sync passes. The value passed in is multiplied by
        /// 100, so 0.25 is shown as 25.
        /// </summary>
        public void UpdateSyncProgress(string message, double percentage)
        {
            SyncDescription = message;
            SyncProgress = percentage * 100;
        }

        public async Task Sync()
        {
            // Progress is reset and the error cleared before any sync work starts, so a previous
            // run's values are not shown during this one.
            SyncProgress = 0;
            IsSyncing = true;
            VerificationError = string.Empty;
            await SyncUtil.SyncWorkoutsAndExercises(settingsRepo, workoutRepo, exerciseRepo, workoutHistoryRepo, exerciseHistoryRepo, shadowRepo,
                awsService, UpdateSyncProgress);
            // The history pass starts only after the workouts-and-exercises pass has completed.
            await SyncUtil.SyncWorkoutAndExerciseHistories(settingsRepo, workoutHistoryRepo, exerciseHistoryRepo, shadowRepo,
                awsService, UpdateSyncProgress);

            // The LastSyncString change is raised on the main thread so bound controls re-read the
            // updated timestamp there.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    OnPropertyChanged(nameof(LastSyncString));
                });
        }

        /// <summary>
        /// The message is sent and the flag flipped only when the state differs from the flag.
        /// Repeated events with the same access level send nothing.
        /// </summary>
        public void Current_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                if (!ConnectionNotified)
                {
                    MessagingCenter.Send(this, "ConnectivityChangedConnected");
                    ConnectionNotified = true;
                }
            }
            else
            {
                if (ConnectionNotified)
                {
                    MessagingCenter.Send(this, "ConnectivityChangedDisconnected");
                    ConnectionNotified = false;
                }
            }
        }
        #endregion Methods
    }
}
