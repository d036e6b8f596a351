/*
 * Each derived view model resolves its repositories and the clock state service from the Xamarin
 * DependencyService in the constructor, so these must be registered before the first view model is
 * built. IsLoading notifies only on a real change. IsPremium and IsStrava are recomputed from the
 * settings on every read and raise no change by themselves.
 */
using System;
using Acr.UserDialogs;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    // the repositories and services a page's view model works with, its loading state, and the Premium and Strava state kept in the settings
    public abstract class ABaseViewModel : ABaseBaseViewModel
    {
        /// <summary>
        /// Static, so one Random is shared by view models of every derived class.
        /// </summary>
        protected static readonly Random random = new Random();

        protected readonly ISettingsRepository settingsRepo;
        protected readonly IWorkoutRepository workoutRepo;
        protected readonly IWorkoutHistoryRepository workoutHistoryRepo;
        protected readonly IExerciseRepository exerciseRepo;
        protected readonly IExerciseHistoryRepository exerciseHistoryRepo;
        protected readonly IShadowRepository shadowRepo;
        protected readonly IClockStateService clockService;
        protected IUserDialogs userDialogs;

        public ABaseViewModel()
        {
            settingsRepo = DependencyService.Get<ISettingsRepository>();
            workoutRepo = DependencyService.Get<IWorkoutRepository>();
            workoutHistoryRepo = DependencyService.Get<IWorkoutHistoryRepository>();
            exerciseRepo = DependencyService.Get<IExerciseRepository>();
            exerciseHistoryRepo = DependencyService.Get<IExerciseHistoryRepository>();
            shadowRepo = DependencyService.Get<IShadowRepository>();
            clockService = DependencyService.Get<IClockStateService>();
        }

        protected bool isLoading;
        public virtual bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// A receipt that is null, empty or only whitespace means not Premium.
        /// </summary>
        public bool IsPremium => !string.IsNullOrWhiteSpace(settingsRepo.Get().PremiumReceiptString);

        public bool IsStrava => !string.IsNullOrWhiteSpace(settingsRepo.Get().StravaRefreshToken);

        public void ReloadPremium()
        {
            // Bindings re-read IsPremium only after this call, for example after the receipt in
            // the settings has changed.
            OnPropertyChanged(nameof(IsPremium));
        }
    }
}
