/*
 * Connects the main page's lifecycle, message subscriptions and buttons to its MainViewModel.
 * OnAppearing subscribes the view model and six MessagingCenter channels, refreshes display state,
 * then runs conditional prompts, a background sync attempt, a premium reload and a trial-expiry
 * check. OnDisappearing removes the same subscriptions. Message callbacks copy Strava and Spotify
 * payloads into the view model, and click handlers either push pages or forward to view model
 * methods. Every handler casts BindingContext to MainViewModel, so that binding context must be
 * set before the page appears.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class MainPage : NoStatusBarPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainViewModel context = (MainViewModel) BindingContext;
            // Paired with UnsubscribeMessages in OnDisappearing, so the view model is subscribed
            // again on each appearance.
            context.SubscribeMessages();

            context.ReloadDisplayProperties();
            context.NotifyWearService();

            ISettingsRepository settingsRepo = DependencyService.Get<ISettingsRepository>(DependencyFetchTarget.GlobalInstance);
            Settings settings = settingsRepo.Get();
            // AnnounceFeature is set in memory whatever the answer, but SaveSettingsAsync runs
            // only on the accepting branch, awaited before the edit page is pushed.
            if (!settings.AnnounceFeature)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await DisplayAlert(AppResources.TimeAnnouncement,
                        AppResources.TimeAnnouncementExplain,
                        AppResources.ShowMe, AppResources.MaybeLater);
                    settings.AnnounceFeature = true;
                    if (answer)
                    {
                        await settingsRepo.SaveSettingsAsync();
                        Navigation.PushAsync(new WorkoutEditPage());
                    }
                });
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await platformService.PresentPrivacyConsentForm();
                });
            }

            // Resets to Main on every appearance, so returning to the page never lands on the
            // workout settings view.
            context.DisplayMode = MainDisplayMode.Main;
            // trySync becomes true only once TryBackgroundSync returns true; until then, each
            // appearance retries the sync.
            if (!trySync && context.TryBackgroundSync())
            {
                trySync = true;
            }

            if (Device.RuntimePlatform == Device.iOS && !settings.NotificationPrompt)
            {
                // NotificationPrompt is recorded only when registration reports success, and the
                // save is started on the thread pool without being awaited.
                if (DependencyService.Get<INotificationService>().RegisterLocalNotification())
                {
                    settings.NotificationPrompt = true;
                    Task.Run(async () => { await settingsRepo.SaveSettingsAsync(); });
                }
            }

            // The flag is cleared after one reload, so later appearances skip it until it is set
            // again.
            if (ReloadPremium)
            {
                context.ReloadPremium();
                ReloadPremium = false;
            }

            // A FirstUseTick of 0 skips the check. Seven days is 7 × 864,000,000,000 =
            // 6,048,000,000,000 ticks, so a first use eight days ago lies before the cutoff and
            // the purchase page opens modally on each appearance while the user is not premium.
            if (!context.IsPremium && settings.FirstUseTick > 0)
            {
                if (settings.FirstUseTick < DateTime.UtcNow.Ticks - 7 * TimeSpan.TicksPerDay)
                {
                    Navigation.PushModalAsync(new NavigationPage(new PurchasePage(AppResources.TrialEnded, AppResources.ThankYouForTryingOut, false))
                    {
                        BarBackgroundColor = FormsConstants.Primary,
                        BarTextColor = Color.White
                    });
                }
            }
            
            // Each subscription is keyed on this page, and the message type and name must match
            // the Unsubscribe calls in OnDisappearing, or the handler stays registered.
            MessagingCenter.Subscribe<WorkoutHistory>(this, "StravaCreate", CreateStravaActivity);
            MessagingCenter.Subscribe<string>(this, "SpotifyIsPlaying", SpotifyIsPlayingChanged);
            MessagingCenter.Subscribe<SpotifyMetadata>(this, "SpotifyMetadata", SpotifyMetaDataChanged);
            MessagingCenter.Subscribe<string>(this, "SpotifyPremium", SpotifyPremiumChanged);
            MessagingCenter.Subscribe<string>(this, "SpotifyAuthorized", SpotifyAuthChanged);
            MessagingCenter.Subscribe<string>(this, "SpotifyError", SpotifyErrorChanged);

            SetupMusicPopupLayout();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            MessagingCenter.Unsubscribe<WorkoutHistory>(this, "StravaCreate");
            MessagingCenter.Unsubscribe<string>(this, "SpotifyIsPlaying");
            MessagingCenter.Unsubscribe<SpotifyMetadata>(this, "SpotifyMetadata");
            MessagingCenter.Unsubscribe<string>(this, "SpotifyPremium");
            MessagingCenter.Unsubscribe<string>(this, "SpotifyAuthorized");
            MessagingCenter.Unsubscribe<string>(this, "SpotifyError");

            MainViewModel context = (MainViewModel) BindingContext;
            context.UnsubscribeMessages();
        }

        private void CreateStravaActivity(WorkoutHistory obj)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            context.CreateStravaActivity(obj);
        }

        /// <summary>
        /// Null metadata is ignored; otherwise song, artists and playing state are overwritten
        /// together.
        /// </summary>
        void SpotifyMetaDataChanged(SpotifyMetadata obj)
        {
            if (obj != null)
            {
                MainViewModel context = (MainViewModel) BindingContext;
                context.SongName = obj.Song;
                context.ArtistName = obj.Artists;
                context.SpotifyIsPlaying = obj.IsPlaying;
            }
        }

        void SpotifyIsPlayingChanged(string obj)
        {
            // Text that bool.TryParse rejects leaves the previous playing state unchanged; it
            // accepts "true" or "false" in any letter case.
            if (bool.TryParse(obj, out var isPlaying))
            {
                MainViewModel context = (MainViewModel) BindingContext;
                context.SpotifyIsPlaying = isPlaying;
            }
        }

        void SpotifyAuthChanged(string obj)
        {
            // The payload is not used; the Spotify state is reloaded from the view model instead.
            MainViewModel context = (MainViewModel) BindingContext;
            context.ReloadIsSpotify();
        }

        void SpotifyPremiumChanged(string obj)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            context.ReloadSpotifyPremium();
        }

        void SpotifyErrorChanged(string obj)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            // The message text is passed through as is, including null.
            context.SpotifyError = obj;
        }

        private void Progress_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WorkoutProgressPage(
                ((MainViewModel) BindingContext).WorkoutGlobalId));
        }

        private void Edit_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WorkoutEditPage());
        }

        private void Add_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SecondSetupPage(WorkoutSetupPageOrigin.Main));
        }

        private void Dup_OnClicked(object sender, EventArgs e)
        {
            // Duplicating reuses the other-workout selection handler, then logs the copy event.
            OtherWorkoutSelect_OnClicked(sender, e);
            
            LogUtil.LogEvent("CopyExisting");
        }

        private void Delete_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Cancel leaves everything unchanged.
                bool answer = await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteCurrentWorkout, AppResources.OK, AppResources.Cancel);
                if (answer)
                {
                    MainViewModel context = (MainViewModel) BindingContext;
                    // The delete runs on the thread pool and is awaited, so the selection page is
                    // pushed only after deletion completes.
                    await Task.Run(async () => { await context.DeleteCurrentWorkout(); });
                    await Navigation.PushAsync(new WorkoutSelectionPage(
                        WorkoutSetupPageOrigin.WorkoutSelectionAfterDeletion));
                }
            });
        }

        private void Note_OnClicked(object sender, EventArgs e)
        {
            MainViewModel context = (MainViewModel) BindingContext;

            LogUtil.LogEvent("MainEditNote");
            
            // Both branches open the same NotePage with the current note. Only the title and the
            // callback differ, and the callback decides whether the edited text is saved as the
            // warmup note or the exercise note.
            if (context.IsShowingWarmupNote())
            {
                Navigation.PushModalAsync(new NavigationPage(
                    new NotePage(AppResources.WarmupNote, context.CurrentNote, SetWarmupNote))
                {
                    BarBackgroundColor = FormsConstants.Primary,
                    BarTextColor = Color.White
                });
            }
            else
            {
                Navigation.PushModalAsync(new NavigationPage(
                    new NotePage(AppResources.ExerciseNote, context.CurrentNote, SetExerciseNote))
                {
                    BarBackgroundColor = FormsConstants.Primary,
                    BarTextColor = Color.White
                });
            }
        }

        private void StartStop_OnClicked(object sender, EventArgs e)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // StartStop is awaited inside the main-thread callback, so exceptions surface
                // there rather than in the click handler.
                await context.StartStop();
            });
        }

        private void WorkoutToggle_OnClicked(object sender, EventArgs e)
        {
            MainViewModel context = (MainViewModel) BindingContext;

            // Toggles between the two display modes. The other workout data is loaded only when
            // entering WorkoutSettings.
            if (context.DisplayMode == MainDisplayMode.Main)
            {
                context.DisplayMode = MainDisplayMode.WorkoutSettings;
                context.LoadOtherWorkoutData();
            }
            else
            {
                context.DisplayMode = MainDisplayMode.Main;
            }
        }

        /// <summary>
        /// These note setters are handed to NotePage as callbacks and forward the edited text to
        /// the view model.
        /// </summary>
        private async Task SetWarmupNote(string newNote)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            await context.SetWarmupNote(newNote);
        }

        private async Task SetExerciseNote(string newNote)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            await context.SetExerciseNote(newNote);
        }

        private void Update_OnClicked(object sender, EventArgs e)
        {
            MainViewModel context = (MainViewModel) BindingContext;
            // The update request goes to the view model; nothing on the page changes directly.
            context.UpdateClient();
        }
    }
}
