/*
 * Drives the workout stopwatch screen. It starts, stops, advances and resets a shared clock
 * service, and saves workout, history and settings records through repositories. It raises
 * property-change notifications so bound views re-read values that are computed on every read from
 * the clock service's current workout. Timing changes arrive as MessagingCenter messages from the
 * background service, which SubscribeMessages registers and UnsubscribeMessages removes by the
 * same names. Each handler notifies only the properties that depend on the digit or phase that
 * changed. Work on other workouts (selecting, loading, deleting) runs in Task.Run and sends its
 * binding updates back through Device.BeginInvokeOnMainThread.
 */
using Acr.UserDialogs;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Views;
using MarcTron.Plugin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    /// <summary>
    /// Holds little state of its own: display mode, the other-workouts list, Spotify playback
    /// fields and the move-next gate. Everything else is read through clockService, settingsRepo
    /// and the repositories it uses but does not declare, which come from AServiceViewModel.
    /// </summary>
    public class MainViewModel : AServiceViewModel
    {
        private readonly IBackgroundService backgroundService;
        private readonly IPlatformSpecificService platformService;
        private readonly INotificationService notificationService;
        private readonly IStravaService stravaService;
        private readonly IFirebaseService firebaseService;
        /// <summary>
        /// Starts as an empty collection rather than null, so WorkoutButtonsRowSpan and
        /// IsWorkoutSettingsModeWithOtherWorkout can read Count before LoadOtherWorkoutData has
        /// replaced it.
        /// </summary>
        private ObservableCollection<WorkoutViewModel> otherWorkouts = new ObservableCollection<WorkoutViewModel>();
        private ICommand moveNextCommand;
        /// <summary>
        /// Gates MoveNextCommand while MoveNextOrReset is awaiting, so a second tap cannot start a
        /// concurrent move or reset; it only takes effect after ChangeCanExecute is raised.
        /// </summary>
        private bool moveNextCanExecute = true;
        private ICommand minusGoalCommand;
        private ICommand plusGoalCommand;
        private readonly ISpotifyService spotifyService;
        private MainDisplayMode displayMode;
        private WorkoutViewModel selectedOtherWorkout;
        /// <summary>
        /// Backing fields for the Spotify properties; their setters raise notifications only when
        /// the new value differs from the stored one.
        /// </summary>
        private string spotifyError;
        private bool spotifyIsPlaying;
        private string songName;
        private string artistName;

        /// <summary>
        /// Each platform service is resolved once from DependencyService and kept for the life of
        /// the view model.
        /// </summary>
        public MainViewModel()
        {
            backgroundService = DependencyService.Get<IBackgroundService>();
            platformService = DependencyService.Get<IPlatformSpecificService>();
            notificationService = DependencyService.Get<INotificationService>();
            stravaService = DependencyService.Get<IStravaService>();
            spotifyService = DependencyService.Get<ISpotifyService>();
            firebaseService = DependencyService.Get<IFirebaseService>();
        }

        /// <summary>
        /// Flips the running flag first, then branches on the new state: true means a start or
        /// resume, false means a stop.
        /// </summary>
        public async Task StartStop()
        {
            var currentWorkout = clockService.GetCurrentWorkout();
            clockService.SetIsRunning(!clockService.GetIsRunning());
            if (clockService.GetIsRunning())
            {
                // All six clock digits at zero means nothing has elapsed yet, so this is a fresh
                // run that needs new history records; resuming after a pause skips this block and
                // keeps the existing history.
                if (clockService.GetHour() == 0 && clockService.GetMin1() == 0 && clockService.GetMin2() == 0
                    && clockService.GetSec1() == 0 && clockService.GetSec2() == 0 && clockService.GetTenth() == 0)
                {
                    // With no warmup and no exercises there is nothing to time. The method returns
                    // before InitializeClockRun and before the background service starts,
                    // refreshing only button and note bindings. This check is also what lets
                    // InitializeClockRun index Exercises[0] without a count check.
                    if (!currentWorkout.HasWarmupTime && (currentWorkout.Exercises == null || currentWorkout.Exercises.Count == 0))
                    {
                        OnPropertyChanged(nameof(StartStopButtonText));
                        OnPropertyChanged(nameof(MoveNextButtonText));
                        OnPropertyChanged(nameof(IsNotRunning));
                        UpdateAllNoteProperties();
                        return;
                    }
                    await InitializeClockRun();
                }
                backgroundService.Start();
                // Analytics only. Exercises?.Count.ToString() yields a null value in the
                // dictionary when the workout has no exercise list.
                LogUtil.LogEvent("StartWatch", new Dictionary<string, string> { { "User", settingsRepo.Get().SignInUser }, { "ExerciseName", currentWorkout.GroupName }, { "HasWarmup", currentWorkout.HasWarmupTime.ToString() }, { "ExerciseCount", currentWorkout.Exercises?.Count.ToString() }, { "SetCount", currentWorkout.NumOfWorkoutSets.ToString() } }, true);
                if (notificationService.IsLowVolume())
                {
                    DependencyService.Get<IToastService>().Show(AppResources.NoSoundPleaseTurnUpVolume);
                }
                // Preloads the interstitial on start for non-premium users, so Reset can later
                // show it without waiting for a load.
                if (!IsPremium)
                {
                    CrossMTAdmob.Current.LoadInterstitial(FormsConstants.InterstitialAdUnit);
                }
                // Any scheduled notification is cleared while a run is active, and
                // App.ToScheduleReminder is set so the reminder can be scheduled again later.
                notificationService.ClearScheduledNotification();
                App.ToScheduleReminder = true;
            }
            else
            {
                // The stop path halts ticking, then saves the current workout with its exercises,
                // so progress persists even if the app is closed while paused.
                backgroundService.Stop(true);
                await workoutRepo.UpdateGroupAndExercises(clockService.GetCurrentWorkout());
                // A background sync is requested only when a network is available and a user is
                // signed in; the same condition appears in Reset and TryBackgroundSync.
                if (IsConnected && !IsSignedOut)
                {
                    platformService.PerformBackgroundSync();
                }
                LogUtil.LogEvent("StopWatch", null, true);
            }
            // Runs after both start and stop, because the button glyphs, quantity controls and
            // notes all depend on the running flag.
            OnPropertyChanged(nameof(StartStopButtonText));
            OnPropertyChanged(nameof(MoveNextButtonText));
            OnPropertyChanged(nameof(IsNotRunning));
            OnPropertyChanged(nameof(IsQuantityEnabled));
            OnPropertyChanged(nameof(GoalIconImage));
            OnPropertyChanged(nameof(QuantityGoal));
            OnPropertyChanged(nameof(CurrentQuantity));
            UpdateAllNoteProperties();
        }

        public ICommand MoveNextCommand
        {
            get
            {
                // Created lazily and cached. MoveNextCanExecute is passed as the CanExecute
                // delegate, so the button's enabled state follows moveNextCanExecute whenever
                // ChangeCanExecute is raised.
                return moveNextCommand = moveNextCommand ?? new Command(async () => await MoveNextOrReset(),
                    MoveNextCanExecute);
            }
        }

        public bool MoveNextCanExecute()
        {
            return moveNextCanExecute;
        }

        /// <summary>
        /// Message names come from nameof on IBackgroundService members, and this instance is the
        /// subscriber key. UnsubscribeMessages must use the same names and instance to remove them.
        /// </summary>
        public void SubscribeMessages()
        {
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateHour), HourUpdated);
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateMin), MinUpdated);
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateSec), SecUpdated);
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateTenth), TenthUpdated);
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateStateDisplay), StateDisplayUpdated);
            MessagingCenter.Subscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateSecondaryStateDisplay), SecondaryStateDisplayUpdated);
        }

        public void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateHour));
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateMin));
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateSec));
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateTenth));
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateStateDisplay));
            MessagingCenter.Unsubscribe<IBackgroundService>(this, nameof(IBackgroundService.UpdateSecondaryStateDisplay));
        }

        /// <summary>
        /// Reset runs first, so the workout is saved, counters are updated and any prompt is shown.
        /// Only then is the group deleted, by the GroupId read after the reset.
        /// </summary>
        public async Task DeleteCurrentWorkout()
        {
            await Reset();
            await workoutRepo.DeleteWorkout(clockService.GetCurrentWorkout().GroupId);
        }

        /// <summary>
        /// Disables the command, does the work, then re-enables it. While running, it advances only
        /// when TotalProgressSec exceeds 1: a tap at 1 second is ignored and a tap at 2 seconds
        /// moves on. When not running, it resets.
        /// </summary>
        private async Task MoveNextOrReset()
        {
            moveNextCanExecute = false;
            (moveNextCommand as Command)?.ChangeCanExecute();
            if (clockService.GetIsRunning())
            {
                if (clockService.GetCurrentWorkout().TotalProgressSec > 1)
                {
                    await MoveNext();
                }
            }
            else
            {
                await Reset();
            }
            moveNextCanExecute = true;
            (moveNextCommand as Command)?.ChangeCanExecute();
        }

        /// <summary>
        /// Fetches the settings object once and mutates it (ResetCount, RatePrompt), then saves it
        /// in a single SaveSettingsAsync at the end. The save happens whether or not the device is
        /// online.
        /// </summary>
        private async Task Reset()
        {
            await backgroundService.Reset();
            var settings = settingsRepo.Get();
            LogUtil.LogEvent("ResetWatch", new Dictionary<string, string> { { "User", settingsRepo.Get().SignInUser } }, true);
            await workoutRepo.UpdateGroupAndExercises(clockService.GetCurrentWorkout());
            settings.ResetCount++;
            // The rate-prompt counter is advanced only inside this connected branch, so offline
            // resets do not count toward the prompt threshold.
            if (IsConnected)
            {
                //in-app rate prompt
                if (await IncrementWorkoutCompletionForRatePrompt() && !settings.HasCrashPreviousSession)
                {
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.EnjoyFitMate, AppResources.WouldYouRate, AppResources.OK, AppResources.MaybeLater))
                    {
                        settings.RatePrompt = true;
                        // Picks the iOS store review address by default and replaces it with the
                        // Play Store page on Android before opening it with Launcher.
                        var url = "itms-apps://itunes.apple.com/us/app/fitmate-stopwatch/id000000000?mt=8&action=write-review";
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            url = "https://play.google.com/store/apps/details?id=com.fenbevel.fitmate";
                        }
                        await Launcher.OpenAsync(new Uri(url));
                    }
                }
                else
                {
                    // A missing UserAccount counts as an invalid token through the ?? false, so a
                    // signed-in user without an account record is sent to SignInPage.
                    if (!IsSignedOut && !(settingsRepo.Get().UserAccount?.IsRefreshTokenValid() ?? false))
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new SignInPage(Utils.SignInPageOrigin.Home, true));
                    }
                    else if (!IsPremium)
                    {
                        CrossMTAdmob.Current.ShowInterstitial();
                    }
                }
                // Sync is requested after any prompt or navigation has been awaited, and only for
                // a signed-in user.
                if (IsConnected && !IsSignedOut)
                {
                    platformService.PerformBackgroundSync();
                }
            }
            await settingsRepo.SaveSettingsAsync();
            // ResetCount is logged after saving, so the logged count matches the stored one.
            LogUtil.LogEvent("ResetCount", new Dictionary<string, string> { { "Count", settings.ResetCount.ToString() } }, true);
            firebaseService.LogEvent("reset");
        }

        private async Task MoveNext()
        {
            // The background service does the phase advance and reports it back through the
            // UpdateStateDisplay message, which refreshes the bindings.
            await backgroundService.MoveNext();
            LogUtil.LogEvent("NextWatch", null, true);
        }

        /// <summary>
        /// A change in the hour means every lower digit has rolled over, so all digit properties
        /// and the total time are notified. MinUpdated and SecUpdated repeat this pattern for the
        /// lower digits.
        /// </summary>
        private void HourUpdated(IBackgroundService service)
        {
            OnPropertyChanged(nameof(Hour));
            OnPropertyChanged(nameof(TotalTimeText));
            OnPropertyChanged(nameof(Min1));
            OnPropertyChanged(nameof(Min2));
            OnPropertyChanged(nameof(Sec1));
            OnPropertyChanged(nameof(Sec2));
            OnPropertyChanged(nameof(Tenth));
            UpdateProgressProgress();
        }

        /// <summary>
        /// Minute rollover resets seconds and tenths as well, so those are notified together with
        /// the minute digits.
        /// </summary>
        private void MinUpdated(IBackgroundService service)
        {
            OnPropertyChanged(nameof(Min1));
            OnPropertyChanged(nameof(Min2));
            OnPropertyChanged(nameof(TotalTimeText));
            OnPropertyChanged(nameof(Sec1));
            OnPropertyChanged(nameof(Sec2));
            OnPropertyChanged(nameof(Tenth));
            UpdateProgressProgress();
        }

        /// <summary>
        /// Progress is refreshed on each second because ProgressProgress is derived from elapsed
        /// time in the current phase.
        /// </summary>
        private void SecUpdated(IBackgroundService service)
        {
            OnPropertyChanged(nameof(Sec1));
            OnPropertyChanged(nameof(Sec2));
            OnPropertyChanged(nameof(TotalTimeText));
            UpdateProgressProgress();
            OnPropertyChanged(nameof(Tenth));
        }

        /// <summary>
        /// Tenth ticks are the most frequent message, so only the single Tenth property is notified
        /// here.
        /// </summary>
        private void TenthUpdated(IBackgroundService service)
        {
            OnPropertyChanged(nameof(Tenth));
        }

        /// <summary>
        /// Fires when the phase (warmup, set, rest) or the current exercise changes. It refreshes
        /// every binding derived from the phase, the current exercise or the goal.
        /// </summary>
        private void StateDisplayUpdated(IBackgroundService service)
        {
            UpdateProgress();
            UpdateProgressProgress();
            OnPropertyChanged(nameof(ProgressColor));
            UpdateProgressProgressVisible();
            UpdateExerciseProgress();
            OnPropertyChanged(nameof(IsQuantityEnabled));
            OnPropertyChanged(nameof(GoalIconImage));
            OnPropertyChanged(nameof(CurrentQuantity));
            OnPropertyChanged(nameof(QuantityGoal));
            UpdateAllNoteProperties();
        }

        /// <summary>
        /// Refreshes the bindings that depend on the running flag or on IsWorkoutRunEnd.
        /// </summary>
        private void SecondaryStateDisplayUpdated(IBackgroundService service)
        {
            OnPropertyChanged(nameof(StartStopButtonText));
            OnPropertyChanged(nameof(MoveNextButtonText));
            OnPropertyChanged(nameof(IsNotRunning));
            OnPropertyChanged(nameof(IsSSButtonEnabled));
        }

        /// <summary>
        /// Prepares the first phase and creates the ongoing history records. Without warmup, it
        /// requires Exercises to hold at least one item; StartStop guarantees this. With warmup,
        /// CurrentExerciseIndex is left unchanged and no exercise history is created here.
        /// </summary>
        private async Task InitializeClockRun()
        {
            var currentWorkout = clockService.GetCurrentWorkout();
            if (!currentWorkout.HasWarmupTime)
            {
                // The first phase is set 1 of exercise 0. Its goal length, auto-advance flag,
                // quantity goal and announcement are copied onto the workout so later reads need
                // not look up the exercise.
                currentWorkout.CurrentExerciseIndex = 0;
                currentWorkout.CurrentWorkoutSet = 1;
                currentWorkout.MaxTotalProgressSec = currentWorkout.Exercises[0].TotalSetSec;
                currentWorkout.CurrentAutoMoveNext = currentWorkout.Exercises[0].AutoMoveNextSet;
                currentWorkout.CurrentQuantity = currentWorkout.Exercises[0].QuantityGoal;
                currentWorkout.CurrentAnnouncement = currentWorkout.Exercises[0].SetAnnouncement;
                UpdateExerciseProgress();
            }
            UpdateProgress();
            OnPropertyChanged(nameof(ProgressColor));
            UpdateProgressProgressVisible();
            // StartTime and LastModifiedUTC are UTC ticks. The warmup goal minutes and seconds are
            // two digits concatenated, for example WarmupMin1 0 and WarmupMin2 5 give "05", while
            // the hour is plain ToString.
            var newHistory = new WorkoutHistory
            {
                WorkoutName = currentWorkout.GroupName,
                IsOngoing = true,
                StartTime = DateTime.UtcNow.Ticks,
                ColorCode = currentWorkout.ColorCode,
                WorkoutGlobalId = currentWorkout.GlobalId,
                GlobalId = Guid.NewGuid().ToString("N"),
                ExerciseOrder = currentWorkout.ExerciseOrder,
                LastModifiedUTC = DateTime.UtcNow.Ticks,
                WarmupGoalHr = currentWorkout.WarmupHour.ToString(),
                WarmupGoalMin = $"{currentWorkout.WarmupMin1}{currentWorkout.WarmupMin2}",
                WarmupGoalSec = $"{currentWorkout.WarmupSec1}{currentWorkout.WarmupSec2}"
            };
            // The workout history is inserted before the exercise history is built, because the
            // exercise history reads newHistory.HistoryId and newHistory.GlobalId to link to it.
            await workoutHistoryRepo.InsertWorkoutHistory(newHistory);
            clockService.SetTempWorkoutHistory(newHistory);
            if (!currentWorkout.HasWarmupTime)
            {
                var exHistory = new ExerciseHistory
                {
                    StartTime = DateTime.UtcNow.Ticks,
                    RoundName = currentWorkout.Exercises[0].ExerciseName,
                    NoRest = currentWorkout.Exercises[0].NoRest,
                    WorkoutSetNumber = currentWorkout.CurrentWorkoutSet,
                    _HistoryId = newHistory.HistoryId,
                    ColorCode = currentWorkout.Exercises[0].ColorCode,
                    RestColorCode = currentWorkout.Exercises[0].RestColorCode,
                    GlobalId = Guid.NewGuid().ToString("N"),
                    WorkoutHistoryGlobalId = newHistory.GlobalId,
                    ExerciseGlobalId = currentWorkout.Exercises[0].GlobalId,
                    ExerciseOrder = currentWorkout.Exercises[0].ExerciseOrder,
                    ExerciseTrainingOrder = currentWorkout.ExerciseOrder,
                    Type = currentWorkout.Exercises[0].Type,
                    Unit = currentWorkout.Exercises[0].Unit,
                    QuantityGoal = currentWorkout.Exercises[0].QuantityGoal,
                    SetGoalHr = currentWorkout.Exercises[0].SetHr,
                    SetGoalMin = currentWorkout.Exercises[0].SetMin,
                    SetGoalSec = currentWorkout.Exercises[0].SetSec,
                    RestGoalHr = currentWorkout.Exercises[0].RestHr,
                    RestGoalMin = currentWorkout.Exercises[0].RestMin,
                    RestGoalSec = currentWorkout.Exercises[0].RestSec
                };
                await exerciseHistoryRepo.InsertExerciseHistory(exHistory, false);
                clockService.SetTempExerciseHistory(exHistory);
            }
            // Saves the workout after the new phase fields and histories have been set on it.
            await workoutRepo.UpdateGroup(clockService.GetCurrentWorkout());
        }

        /// <summary>
        /// Replays the three display handlers to refresh every binding at once. The handlers never
        /// read their service argument, so passing null works.
        /// </summary>
        public void ReloadDisplayProperties()
        {
            OnPropertyChanged(nameof(WorkoutName));
            OnPropertyChanged(nameof(WorkoutSummary));
            HourUpdated(null);
            StateDisplayUpdated(null);
            SecondaryStateDisplayUpdated(null);
        }

        /// <summary>
        /// Increments and saves the completion counter on every call, even after RatePrompt is set.
        /// It returns true only when RatePrompt is unset and the counter is an exact multiple of
        /// the threshold; with a threshold of 5, counts 5, 10 and 15 return true.
        /// </summary>
        private async Task<bool> IncrementWorkoutCompletionForRatePrompt()
        {
            var settings = settingsRepo.Get();
            settings.CompleteWorkoutForRate++;
            await settingsRepo.SaveSettingsAsync();
            if (settings.RatePrompt)
            {
                return false;
            }
            return settings.CompleteWorkoutForRate % Constants.COMPLETE_WORKOUT_RATE_PROMPT_THRESHOLD == 0;
        }

        /// <summary>
        /// The duplicate is inserted first so it has a GroupId, then recorded as the current group
        /// in settings, then made current with no workout or exercise history attached.
        /// </summary>
        public async Task CopyExistingWorkout()
        {
            var copied = clockService.GetCurrentWorkout().Duplicate();
            await workoutRepo.InsertGroup(copied);
            settingsRepo.Get().CurrentGroupId = copied.GroupId;
            await settingsRepo.SaveSettingsAsync();
            clockService.SetCurrentWorkout(copied, null, null);
        }

        public ICommand MinusGoalCommand
        {
            get => minusGoalCommand = minusGoalCommand ?? new Command(MinusGoal);
        }

        /// <summary>
        /// Decrements only when the value is at least 1, so this command never makes the quantity
        /// negative; a value of 0.5 stays 0.5.
        /// </summary>
        private void MinusGoal()
        {
            var currQuantity = clockService.GetCurrentWorkout().CurrentQuantity;
            if (currQuantity >= 1)
            {
                clockService.GetCurrentWorkout().CurrentQuantity = currQuantity - 1;
                OnPropertyChanged(nameof(CurrentQuantity));
            }
        }

        public ICommand PlusGoalCommand
        {
            get => plusGoalCommand = plusGoalCommand ?? new Command(PlusGoal);
        }

        /// <summary>
        /// No upper bound is applied; each tap adds exactly 1 to the current quantity.
        /// </summary>
        private void PlusGoal()
        {
            var currQuantity = clockService.GetCurrentWorkout().CurrentQuantity;
            clockService.GetCurrentWorkout().CurrentQuantity = currQuantity + 1;
            OnPropertyChanged(nameof(CurrentQuantity));
        }

        /// <summary>
        /// Only iOS pushes the current workout and IdToken to the wear service; other platforms do
        /// nothing.
        /// </summary>
        public void NotifyWearService()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IWearService>().SendCurrentWorkout(clockService.GetCurrentWorkout(), settingsRepo.Get().IdToken);
            }
        }

        /// <summary>
        /// Returns true when there is no current workout or no current exercise index, meaning a
        /// note edit should target the warmup note rather than an exercise note.
        /// </summary>
        internal bool IsShowingWarmupNote()
        {
            var currWorkout = clockService.GetCurrentWorkout();
            return currWorkout == null ? true : (!currWorkout.CurrentExerciseIndex.HasValue);
        }

        /// <summary>
        /// Does nothing when there is no current workout; otherwise it saves only the note field
        /// and refreshes the note bindings.
        /// </summary>
        internal async Task SetWarmupNote(string newNote)
        {
            var currWorkout = clockService.GetCurrentWorkout();
            if (currWorkout != null)
            {
                currWorkout.WarmupNote = newNote;
                await workoutRepo.UpdateWorkoutNote(currWorkout);
                UpdateAllNoteProperties();
            }
        }

        /// <summary>
        /// The guard checks the index range and a non-null element before writing, so an
        /// out-of-range or missing exercise is ignored silently.
        /// </summary>
        internal async Task SetExerciseNote(string newNote)
        {
            var currWorkout = clockService.GetCurrentWorkout();
            if (currWorkout != null && currWorkout.Exercises != null && currWorkout.CurrentExerciseIndex.HasValue
                && currWorkout.Exercises.Count > currWorkout.CurrentExerciseIndex.Value && currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value] != null)
            {
                currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value].Note = newNote;
                await exerciseRepo.UpdateExerciseNote(currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value]);
                UpdateAllNoteProperties();
            }
        }

        /// <summary>
        /// Returns whether a sync was actually requested, so the caller can tell an offline or
        /// signed-out skip from a started sync.
        /// </summary>
        internal bool TryBackgroundSync()
        {
            if (IsConnected && !IsSignedOut)
            {
                platformService.PerformBackgroundSync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// IsNotRunning is included because the note display depends on whether the clock is
        /// running.
        /// </summary>
        public void UpdateAllNoteProperties()
        {
            OnPropertyChanged(nameof(CurrentNote));
            OnPropertyChanged(nameof(IsNotRunning));
            OnPropertyChanged(nameof(HasNoNoteToShow));
        }

        /// <summary>
        /// Notifies everything derived from the current phase: label, sub-label, the three phase
        /// icons and the colour.
        /// </summary>
        public void UpdateProgress()
        {
            OnPropertyChanged(nameof(ProgressText));
            OnPropertyChanged(nameof(ProgressSubText));
            OnPropertyChanged(nameof(ProgressImage));
            OnPropertyChanged(nameof(GoalImage));
            OnPropertyChanged(nameof(AnnounceImage));
            OnPropertyChanged(nameof(ProgressColor));
        }
        public void UpdateProgressProgress()
        {
            OnPropertyChanged(nameof(ProgressProgress));
        }

        public void UpdateProgressProgressVisible()
        {
            OnPropertyChanged(nameof(IsProgressProgressVisible));
        }
        /// <summary>
        /// Notifies every binding that depends on the current exercise index or set number.
        /// </summary>
        public void UpdateExerciseProgress()
        {
            OnPropertyChanged(nameof(ExerciseText));
            OnPropertyChanged(nameof(ExerciseIndexText));
            OnPropertyChanged(nameof(ExerciseSubText));
            OnPropertyChanged(nameof(IsExerciseTextVisible));
            OnPropertyChanged(nameof(IsExerciseSubTextVisible));
            OnPropertyChanged(nameof(ExerciseProgress));
            OnPropertyChanged(nameof(IsProgressSet));
        }

        /// <summary>
        /// Clears the update flag before opening the store page. The settings save runs in a
        /// background Task.Run that is not awaited, and ToUpdateClient then reads false.
        /// </summary>
        public void UpdateClient()
        {
            settingsRepo.Get().ToUpdate = false;
            string url = "itms-apps://itunes.apple.com/us/app/fitmate-stopwatch/id000000000?ls=1&mt=8";
            if (Device.RuntimePlatform == Device.Android)
            {
                url = "https://play.google.com/store/apps/details?id=com.fenbevel.fitmate";
            }
            Launcher.OpenAsync(new Uri(url));
            Task.Run(async () =>
            {
                await settingsRepo.SaveSettingsAsync();
            });
            OnPropertyChanged(nameof(ToUpdateClient));
        }

        /// <summary>
        /// Refreshes IsConnected from Xamarin.Essentials. It sets an error when Spotify is missing,
        /// or when Spotify is installed but not authorized and there is no internet. It only ever
        /// sets SpotifyError, never clears an earlier value.
        /// </summary>
        public void CalculateSpotifyProperties()
        {
            IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (spotifyService.IsInstalled())
            {
                if (!spotifyService.IsAuthorized() && !IsConnected)
                {
                    SpotifyError = AppResources.NoNetworkConnection;
                }
            }
            else
            {
                SpotifyError = AppResources.SpotifyAppNotInstalled;
            }
            ReloadIsSpotify();
            ReloadSpotifyPremium();
        }

        public void ReloadIsSpotify()
        {
            OnPropertyChanged(nameof(IsSpotify));
            OnPropertyChanged(nameof(NeedSpotifyAuth));
            OnPropertyChanged(nameof(SpotifyVisible));
        }

        public void ReloadSpotifyPremium()
        {
            OnPropertyChanged(nameof(SpotifyNextButtonVisible));
        }

        public void LaunchSpotify()
        {
            spotifyService.LaunchSpotify();
        }

        public void SpotifyAuth()
        {
            spotifyService.Connect();
        }

        /// <summary>
        /// Chooses pause or resume from the locally tracked SpotifyIsPlaying, which is set from
        /// outside this class, rather than by asking the Spotify service.
        /// </summary>
        public void SpotifyPlayResume()
        {
            if (SpotifyIsPlaying)
            {
                spotifyService.Pause();
            }
            else
            {
                spotifyService.Resume();
            }
        }

        public void SpotifyNext()
        {
            spotifyService.Next();
        }

        public void SpotifyPrevious()
        {
            spotifyService.Previous();
        }

        public int Hour { get => clockService.GetHour(); }
        public int Min1 { get => clockService.GetMin1(); }
        public int Min2 { get => clockService.GetMin2(); }
        public int Sec1 { get => clockService.GetSec1(); }
        public int Sec2 { get => clockService.GetSec2(); }
        public int Tenth { get => clockService.GetTenth(); }
        /// <summary>
        /// Returns one of two icon-font glyphs depending on whether the clock is running;
        /// MoveNextButtonText works the same way.
        /// </summary>
        public string StartStopButtonText { get => clockService.GetIsRunning() ? "\uE805" : "\uE803"; }
        public string MoveNextButtonText { get => clockService.GetIsRunning() ? "\uE80B" : "\uE802"; }
        /// <summary>
        /// A null workout counts as not ended, so the start/stop button stays enabled.
        /// </summary>
        public bool IsSSButtonEnabled { get => !(clockService.GetCurrentWorkout()?.IsWorkoutRunEnd ?? false); }
        /// <summary>
        /// Concatenates the total-time digits with separators; THour 1, TMin 0 and 5, TSec 3 and 2
        /// give "1:05:32".
        /// </summary>
        public string TotalTimeText { get => clockService.GetTHour() + ":" + clockService.GetTMin1() + clockService.GetTMin2() + ":" + clockService.GetTSec1() + clockService.GetTSec2(); }
        public string WorkoutName { get => clockService.GetCurrentWorkout().GroupName; }
        /// <summary>
        /// Only counts above 1 use the plural resource, so 0 exercises shows the singular form. For
        /// example, 3 exercises and 1 set give "3 {Exercises}, 1 {SetNoCap}, " followed by the
        /// order's short description.
        /// </summary>
        public string WorkoutSummary
        {
            get
            {
                var workout = clockService.GetCurrentWorkout();
                var numOfExercise = workout.Exercises?.Count ?? 0;
                var exText = numOfExercise > 1 ? AppResources.Exercises : AppResources.ExerciseNoCap;
                var setCount = workout.NumOfWorkoutSets;
                var setText = setCount > 1 ? AppResources.SetsNoCap : AppResources.SetNoCap;
                return $"{numOfExercise} {exText}, {setCount} {setText}, {workout.ExerciseOrder.GetShortDescription()}";
            }
        }

        public string WorkoutGlobalId
        {
            get => clockService.GetCurrentWorkout().GlobalId;
        }

        /// <summary>
        /// Reads the workout's current quantity only when the current exercise is quantity-based;
        /// otherwise it shows "0". The getter indexes Exercises without a range check.
        /// </summary>
        public string CurrentQuantity
        {
            get
            {
                var currWorkout = clockService.GetCurrentWorkout();
                if (currWorkout.Exercises != null && currWorkout.CurrentExerciseIndex.HasValue
                    && currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value].Type == ExerciseType.QuantityBased)
                {
                    return clockService.GetCurrentWorkout().CurrentQuantity.ToString();
                }
                return "0";
            }
            set
            {
                // Blank or unparsable text is ignored, so the stored quantity keeps its old value.
                // double.TryParse uses the current culture, and the setter does not check the
                // exercise type.
                if (!string.IsNullOrWhiteSpace(value) && double.TryParse(value, out double newQuantity))
                {
                    clockService.GetCurrentWorkout().CurrentQuantity = newQuantity;
                    OnPropertyChanged(nameof(CurrentQuantity));
                }
            }
        }

        /// <summary>
        /// Formats the goal with the lowercased unit name looked up by the exercise's Unit, for
        /// example "20 " followed by the unit; non-quantity exercises and warmup show "-".
        /// </summary>
        public string QuantityGoal
        {
            get
            {
                var currWorkout = clockService.GetCurrentWorkout();
                if (currWorkout.Exercises != null && currWorkout.CurrentExerciseIndex.HasValue)
                {
                    var currEx = currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value];
                    if (currEx.Type == ExerciseType.QuantityBased)
                    {
                        return $"{currEx.QuantityGoal} {Constants.QUANTITYBASE_DESCRIPTION[currEx.Unit].ToLower()}";
                    }
                }
                return "-";
            }
        }

        /// <summary>
        /// Quantity editing is allowed only while running, during the set part (not rest) of a
        /// quantity-based exercise; a missing exercise list or index also gives false.
        /// </summary>
        public bool IsQuantityEnabled
        {
            get
            {
                if (IsNotRunning)
                {
                    return false;
                }
                var currWorkout = clockService.GetCurrentWorkout();
                if (currWorkout.Exercises != null && currWorkout.CurrentExerciseIndex.HasValue)
                {
                    return !currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value].IsCurrentlyRest &&
                        currWorkout.Exercises[currWorkout.CurrentExerciseIndex.Value].Type == ExerciseType.QuantityBased;
                }
                return false;
            }
        }

        public string GoalIconImage { get => IsQuantityEnabled ? "goal" : "goaldisable"; }
        public string AdId
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return "YOUR_IOS_AD_UNIT_ID";
                }
                else
                {
                    return "YOUR_ANDROID_AD_UNIT_ID";
                }
            }
        }
        /// <summary>
        /// Passthrough to the clock service's current phase, for callers outside the bindings.
        /// </summary>
        public ProgressType GetProgress()
        {
            return clockService.GetProgress();
        }

        /// <summary>
        /// Builds the icon name from the phase plus an optional "goal" suffix once elapsed time
        /// strictly exceeds the phase goal. For example, a set past its goal gives "setgoal", while
        /// a set exactly at its goal gives "set"; the NA phase gives an empty name.
        /// </summary>
        public string ProgressImage
        {
            get
            {
                string subImage = string.Empty;
                if (clockService.GetCurrentWorkout().TotalProgressSec > clockService.GetCurrentWorkout().MaxTotalProgressSec)
                {
                    subImage = "goal";
                }
                switch (clockService.GetProgress())
                {
                    case ProgressType.Warmup: return "warmup" + subImage;
                    case ProgressType.Set: return "set" + subImage;
                    case ProgressType.Rest: return "rest" + subImage;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Auto-advance takes precedence: when CurrentAutoMoveNext is set, the auto icon for the
        /// phase is shown even past the goal; otherwise "goalcheck" appears only after elapsed time
        /// exceeds the goal.
        /// </summary>
        public string GoalImage
        {
            get
            {
                if (clockService.GetCurrentWorkout().CurrentAutoMoveNext)
                {
                    switch (clockService.GetProgress())
                    {
                        case ProgressType.Warmup: return "autowarmup";
                        case ProgressType.Set: return "autoset";
                        case ProgressType.Rest: return "autorest";
                        default: return string.Empty;
                    }
                }
                else if (clockService.GetCurrentWorkout().TotalProgressSec > clockService.GetCurrentWorkout().MaxTotalProgressSec)
                {
                    return "goalcheck";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// An announcement value of 0 hides the icon entirely. Past the goal, a single
        /// "announcedone" icon replaces the phase-specific one.
        /// </summary>
        public string AnnounceImage
        {
            get
            {
                var currWorkout = clockService.GetCurrentWorkout();
                if (currWorkout.CurrentAnnouncement == 0)
                {
                    return string.Empty;
                }
                if (currWorkout.TotalProgressSec > currWorkout.MaxTotalProgressSec)
                {
                    return "announcedone";
                }
                switch (clockService.GetProgress())
                {
                    case ProgressType.Warmup: return "announcewarmup";
                    case ProgressType.Set: return "announceset";
                    case ProgressType.Rest: return "announcerest";
                    default: return string.Empty;
                }
            }
        }


        public string ProgressText
        {
            get
            {
                switch (clockService.GetProgress())
                {
                    case ProgressType.Warmup: return AppResources.Warmup;
                    case ProgressType.Set: return AppResources.Set;
                    case ProgressType.Rest: return AppResources.Rest;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Once elapsed time exceeds the goal in any real phase, GoalBlue overrides the phase
        /// colour; the NA phase always uses PrimaryText.
        /// </summary>
        public Color ProgressColor
        {
            get
            {
                var progress = clockService.GetProgress();
                if (progress != ProgressType.NA && clockService.GetCurrentWorkout().TotalProgressSec > clockService.GetCurrentWorkout().MaxTotalProgressSec)
                {
                    return FormsConstants.GoalBlue;
                }
                switch (progress)
                {
                    case ProgressType.Warmup: return FormsConstants.WarmupBlue;
                    case ProgressType.Set: return FormsConstants.WorkoutRed;
                    case ProgressType.Rest: return FormsConstants.RestGreen;
                    default: return FormsConstants.PrimaryText;
                }
            }
        }

        /// <summary>
        /// Shows the goal duration of the current phase. Set and Rest read Exercises at
        /// CurrentExerciseIndex.Value, so they rely on the index being set whenever those phases
        /// are active.
        /// </summary>
        public string ProgressSubText
        {
            get
            {
                var workout = clockService.GetCurrentWorkout();
                switch (clockService.GetProgress())
                {
                    case ProgressType.Warmup: return DateTimeUtil.ShortenDurationDisplay(workout.WarmupHour, workout.WarmupMin1, workout.WarmupMin2, workout.WarmupSec1, workout.WarmupSec2);
                    case ProgressType.Set:
                        {
                            Exercise currEx = workout.Exercises[workout.CurrentExerciseIndex.Value];
                            string prefix = string.Empty;
                            // Quantity-based sets get the Est prefix because their duration is an
                            // estimate next to the count goal; no-rest sets also get the NoRest
                            // suffix.
                            if (currEx.Type == ExerciseType.QuantityBased)
                            {
                                prefix = AppResources.Est + " ";
                            }
                            if (currEx.NoRest)
                            {
                                return $"{prefix}{DateTimeUtil.ShortenDurationDisplay(currEx.SetHr, currEx.SetMin, currEx.SetSec)} {AppResources.NoRest}";
                            }
                            return $"{prefix}{DateTimeUtil.ShortenDurationDisplay(currEx.SetHr, currEx.SetMin, currEx.SetSec)}";
                        }
                    case ProgressType.Rest:
                        {
                            Exercise currEx = workout.Exercises[workout.CurrentExerciseIndex.Value];
                            return DateTimeUtil.ShortenDurationDisplay(currEx.RestHr, currEx.RestMin, currEx.RestSec);
                        }
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Comes straight from the clock service and is notified on each second and on each phase
        /// change.
        /// </summary>
        public double ProgressProgress { get => clockService.GetProgressProgress(); }

        public bool IsProgressProgressVisible
        {
            get
            {
                var progress = clockService.GetProgress();
                // Hidden only in the NA phase, when no phase is being timed.
                return progress == ProgressType.Rest || progress == ProgressType.Set || progress == ProgressType.Warmup;
            }
        }

        public string ExerciseText
        {
            get
            {
                var progress = clockService.GetProgress();
                // The exercise name is shown only during set or rest; warmup and NA return an
                // empty string.
                if (progress == ProgressType.Set || progress == ProgressType.Rest)
                {
                    Workout workout = clockService.GetCurrentWorkout();
                    return workout.Exercises[workout.CurrentExerciseIndex.Value].ExerciseName;
                }
                return string.Empty;
            }
        }

        public string ExerciseIndexText
        {
            get
            {
                ProgressType progress = clockService.GetProgress();
                if (progress == ProgressType.Set || progress == ProgressType.Rest)
                {
                    Workout workout = clockService.GetCurrentWorkout();
                    if (workout.Exercises?.Count > 0)
                    {
                        // Shows 1-based positions: index 1 of 4 exercises in set 2 of 3 gives
                        // "Exercise 2/4, set 2/3". With no exercises, only the set count is shown.
                        return $"{AppResources.Exercise} {workout.CurrentExerciseIndex.Value + 1}/{workout.Exercises.Count}, {AppResources.SetNoCap} {workout.CurrentWorkoutSet}/{workout.NumOfWorkoutSets}";
                    }
                    return $"{AppResources.SetCap} {workout.CurrentWorkoutSet}/{workout.NumOfWorkoutSets}";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Previews what comes after the current phase. On the last exercise of the last set it
        /// returns the Complete text; the guard matches IsExerciseSubTextVisible.
        /// </summary>
        public string ExerciseSubText
        {
            get
            {
                Workout workout = clockService.GetCurrentWorkout();
                if (workout.Exercises != null && workout.Exercises.Count > 0 && workout.NumOfWorkoutSets > 0 && workout.CurrentExerciseIndex != null)
                {
                    if (workout.CurrentExerciseIndex == workout.Exercises.Count - 1 && workout.CurrentWorkoutSet == workout.NumOfWorkoutSets)
                    {
                        return AppResources.CompleteCap;
                    }
                    StringBuilder sbNextExerciseText = new StringBuilder();
                    // Circuit order moves to the next exercise and wraps, so with 3 exercises
                    // index 2 goes to 0. Otherwise the exercise stays the same until its last set
                    // ends, then moves to index + 1.
                    int nextExerciseIndex = workout.ExerciseOrder == ExerciseTrainingOrder.Circuit
                        ? (workout.CurrentExerciseIndex.Value + 1) % workout.Exercises.Count
                        : (workout.CurrentWorkoutSet == workout.NumOfWorkoutSets ? workout.CurrentExerciseIndex.Value + 1 : workout.CurrentExerciseIndex.Value);
                    // The name is omitted when the next exercise is the current one, for example a
                    // circuit with one exercise where (0 + 1) % 1 = 0. In that case the set text
                    // uses the capitalised form with no leading comma.
                    if (nextExerciseIndex != workout.CurrentExerciseIndex)
                    {
                        sbNextExerciseText.Append(workout.Exercises[nextExerciseIndex].ExerciseName);
                    }
                    var setNextText = sbNextExerciseText.Length == 0 ? AppResources.SetCap : $", {AppResources.SetNoCap}";
                    if (workout.ExerciseOrder == ExerciseTrainingOrder.Circuit)
                    {
                        // In circuit order the set number advances only on wrap-around: index 2 of
                        // 3 in set 2 gives the first exercise's name plus ", set 3", while index 1
                        // gives just the next name.
                        if (nextExerciseIndex <= workout.CurrentExerciseIndex)
                        {
                            sbNextExerciseText.Append($"{setNextText} {workout.CurrentWorkoutSet + 1}");
                        }
                    }
                    else
                    {
                        // The set number wraps by modulo; with 3 sets, set 3 gives (3 % 3) + 1 =
                        // 1, paired with the next exercise's name, and set 1 gives 2 with no name.
                        var nextSetNumber = (workout.CurrentWorkoutSet % workout.NumOfWorkoutSets) + 1;
                        sbNextExerciseText.Append($"{setNextText} {nextSetNumber}");
                    }
                    return sbNextExerciseText.ToString();
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Progress through the exercise list as reported by the clock service, refreshed by
        /// UpdateExerciseProgress.
        /// </summary>
        public double ExerciseProgress
        {
            get => clockService.GetExerciseProgress();
        }

        public bool IsExerciseTextVisible
        {
            get
            {
                ProgressType progress = clockService.GetProgress();
                // Exercise labels are shown only during set or rest, matching when ExerciseText is
                // non-empty.
                return progress == ProgressType.Rest || progress == ProgressType.Set;
            }
        }

        /// <summary>
        /// True only during the set phase of an exercise; rest, warmup and NA give false.
        /// </summary>
        public bool IsProgressSet
        {
            get
            {
                return clockService.GetProgress() == ProgressType.Set;
            }
        }

        public bool IsExerciseSubTextVisible
        {
            get
            {
                Workout workout = clockService.GetCurrentWorkout();
                // Uses the same condition that ExerciseSubText checks before building its text.
                return workout.Exercises != null && workout.Exercises.Count > 0 && workout.NumOfWorkoutSets > 0 && workout.CurrentExerciseIndex != null;
            }
        }

        /// <summary>
        /// Without a current exercise index it shows the warmup note, or an empty string if that
        /// note is blank. With an in-range index it returns the exercise's Note, which may be null;
        /// HasNoNoteToShow treats null as no note.
        /// </summary>
        public string CurrentNote
        {
            get
            {
                Workout workout = clockService.GetCurrentWorkout();
                if (workout != null)
                {
                    if (!workout.CurrentExerciseIndex.HasValue)
                    {
                        if (!string.IsNullOrWhiteSpace(workout.WarmupNote))
                        {
                            return workout.WarmupNote;
                        }
                    }
                    else if (workout.Exercises != null && workout.CurrentExerciseIndex != null && workout.Exercises.Count > workout.CurrentExerciseIndex.Value && workout.Exercises[workout.CurrentExerciseIndex.Value] != null)
                    {
                        return workout.Exercises[workout.CurrentExerciseIndex.Value].Note;
                    }
                }
                return String.Empty;
            }
        }

        public bool IsNotRunning
        {
            get => !clockService.GetIsRunning();
        }

        public bool HasNoNoteToShow
        {
            get => string.IsNullOrWhiteSpace(CurrentNote);
        }

        /// <summary>
        /// Setting the same mode raises nothing. A change notifies only the derived properties
        /// whose mode is entered or left; WorkoutSettings to Main notifies both groups.
        /// </summary>
        public MainDisplayMode DisplayMode
        {
            get => displayMode;
            set
            {
                if (displayMode != value)
                {
                    var oldDisplayMode = displayMode;
                    displayMode = value;
                    OnPropertyChanged(nameof(DisplayMode));
                    if (oldDisplayMode == MainDisplayMode.Main || value == MainDisplayMode.Main)
                    {
                        OnPropertyChanged(nameof(IsMainDisplayMode));
                        OnPropertyChanged(nameof(ExpandIcon));
                    }
                    if (oldDisplayMode == MainDisplayMode.WorkoutSettings || value == MainDisplayMode.WorkoutSettings)
                    {
                        OnPropertyChanged(nameof(IsWorkoutSettingsMode));
                        OnPropertyChanged(nameof(IsWorkoutSettingsModeWithOtherWorkout));
                    }
                }
            }
        }
        public string ExpandIcon { get => displayMode == MainDisplayMode.Main ? "plusxs" : "minusxs"; }
        public bool IsMainDisplayMode { get => displayMode == MainDisplayMode.Main; }
        public bool IsWorkoutSettingsMode { get => displayMode == MainDisplayMode.WorkoutSettings; }
        /// <summary>
        /// Buttons span 3 rows when there are no other workouts to list, and 1 row once the list
        /// has items.
        /// </summary>
        public int WorkoutButtonsRowSpan { get => otherWorkouts.Count == 0 ? 3 : 1; }
        public bool IsWorkoutSettingsModeWithOtherWorkout { get => IsWorkoutSettingsMode && otherWorkouts.Count > 0; }
        /// <summary>
        /// Replacing the whole collection raises notifications for its count-based dependents,
        /// which item-level collection events alone would not refresh.
        /// </summary>
        public ObservableCollection<WorkoutViewModel> OtherWorkouts
        {
            get => otherWorkouts;
            set
            {
                otherWorkouts = value;
                OnPropertyChanged(nameof(OtherWorkouts));
                OnPropertyChanged(nameof(WorkoutButtonsRowSpan));
                OnPropertyChanged(nameof(IsWorkoutSettingsModeWithOtherWorkout));
            }
        }

        /// <summary>
        /// Storing null only records the field. A non-null value switches the current workout in
        /// the background: it saves the old workout, loads the new one's histories, makes it
        /// current, saves CurrentGroupId, then refreshes the UI on the main thread.
        /// </summary>
        public WorkoutViewModel SelectedOtherWorkout
        {
            get => selectedOtherWorkout;
            set
            {
                selectedOtherWorkout = value;
                if (selectedOtherWorkout != null)
                {
                    LogUtil.LogEvent("SelectWorkout", new Dictionary<string, string>(){
                        { "WorkoutName", selectedOtherWorkout.WorkoutName }
                    }, true);
                    Task.Run(async () =>
                    {
                        if (clockService.GetCurrentWorkout() != null)
                        {
                            await workoutRepo.UpdateGroupAndExercises(clockService.GetCurrentWorkout());
                        }
                        // The selected item's MirrorWorkout is what becomes the clock's current
                        // workout; its history ids point to any run that was left unfinished.
                        var newWorkout = value.MirrorWorkout;
                        WorkoutHistory woHistory = null;
                        if (newWorkout.CurrentWorkoutHistoryId.HasValue)
                        {
                            try
                            {
                                woHistory = await workoutHistoryRepo.GetWorkoutHistoryOnly(newWorkout.CurrentWorkoutHistoryId.Value);
                            }
                            catch (Exception)
                            {
                                // If the stored workout history cannot be loaded, its id is
                                // cleared and the workout is made current with no workout history.
                                newWorkout.CurrentWorkoutHistoryId = null;
                            }
                        }
                        ExerciseHistory exHistory = null;
                        if (newWorkout.CurrentExerciseHistoryId.HasValue)
                        {
                            try
                            {
                                exHistory = await exerciseHistoryRepo.GetExerciseHistory(newWorkout.CurrentExerciseHistoryId.Value);
                            }
                            catch (Exception)
                            {
                                // If the exercise history cannot be loaded, its id is cleared in
                                // the same way and the exercise history is passed as null.
                                newWorkout.CurrentExerciseHistoryId = null;
                            }
                        }
                        clockService.SetCurrentWorkout(newWorkout, woHistory, exHistory);
                        settingsRepo.Get().CurrentGroupId = newWorkout.GroupId;
                        await settingsRepo.SaveSettingsAsync();
                        // Binding updates must run on the UI thread. Any exception there is
                        // swallowed, so a failed refresh leaves the new workout current anyway.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                ReloadDisplayProperties();
                                NotifyWearService();
                                // Selecting a workout returns the screen to Main mode and
                                // re-notifies SelectedOtherWorkout, so the list sees the completed
                                // selection.
                                DisplayMode = MainDisplayMode.Main;
                                OnPropertyChanged(nameof(SelectedOtherWorkout));
                            }
                            catch (Exception) { }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Read from settings on every access; UpdateClient clears it and then notifies.
        /// </summary>
        public bool ToUpdateClient { get => settingsRepo.Get().ToUpdate; }

        public bool IsSpotify
        {
            get => spotifyService.IsAuthorized();
        }

        /// <summary>
        /// A change also refreshes NeedSpotifyAuth, SpotifyErrorVisible and SpotifyVisible, because
        /// all three depend on whether an error is present.
        /// </summary>
        public string SpotifyError
        {
            get => spotifyError;
            set
            {
                if (value != spotifyError)
                {
                    spotifyError = value;
                    OnPropertyChanged(nameof(SpotifyError));
                    OnPropertyChanged(nameof(NeedSpotifyAuth));
                    OnPropertyChanged(nameof(SpotifyErrorVisible));
                    OnPropertyChanged(nameof(SpotifyVisible));
                }
            }
        }

        public bool SpotifyErrorVisible
        {
            get => !string.IsNullOrWhiteSpace(SpotifyError);
        }

        /// <summary>
        /// NeedSpotifyAuth and SpotifyVisible are mutually exclusive, and both are false while an
        /// error is shown. The next button also requires a premium Spotify account.
        /// </summary>
        public bool NeedSpotifyAuth { get => !IsSpotify && string.IsNullOrWhiteSpace(SpotifyError); }
        public bool SpotifyVisible { get => IsSpotify && string.IsNullOrWhiteSpace(SpotifyError); }
        public bool SpotifyNextButtonVisible { get => SpotifyVisible && spotifyService.IsPremium(); }

        /// <summary>
        /// Set from outside this class; a change also updates the play/pause icon.
        /// </summary>
        public bool SpotifyIsPlaying
        {
            get => spotifyIsPlaying;
            set
            {
                if (value != spotifyIsPlaying)
                {
                    spotifyIsPlaying = value;
                    OnPropertyChanged(nameof(SpotifyIsPlaying));
                    OnPropertyChanged(nameof(SpotifyPlayButtonIcon));
                }
            }
        }

        public string SpotifyPlayButtonIcon
        {
            get => spotifyIsPlaying ? "spause" : "splay";
        }

        /// <summary>
        /// SongName and ArtistName only store values and notify; this class never sets them itself.
        /// </summary>
        public string SongName
        {
            get => songName;
            set
            {
                if (value != songName)
                {
                    songName = value;
                    OnPropertyChanged(nameof(SongName));
                }
            }
        }

        public string ArtistName
        {
            get => artistName;
            set
            {
                if (value != artistName)
                {
                    artistName = value;
                    OnPropertyChanged(nameof(ArtistName));
                }
            }
        }

        /// <summary>
        /// Builds the full list off the UI thread, excluding the current group, then swaps it in
        /// once on the main thread so the bound list changes in one step rather than once per item.
        /// </summary>
        public void LoadOtherWorkoutData()
        {
            Task.Run(async () =>
            {
                ObservableCollection<WorkoutViewModel> occWorkoutVms = new ObservableCollection<WorkoutViewModel>();
                List<Workout> workouts = await workoutRepo.GetNonCurrentWorkoutWithExercises(clockService.GetCurrentWorkout().GroupId);
                foreach (Workout wo in workouts)
                {
                    WorkoutViewModel woVm = new WorkoutViewModel(wo);
                    occWorkoutVms.Add(woVm);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    OtherWorkouts = occWorkoutVms;
                    OnPropertyChanged(nameof(WorkoutButtonsRowSpan));
                    OnPropertyChanged(nameof(IsWorkoutSettingsModeWithOtherWorkout));
                });
            });
        }

        /// <summary>
        /// Finds the item's position by a linear scan on the calling thread, then does the storage
        /// work in the background.
        /// </summary>
        public void DeleteOtherWorkout(int groupId)
        {
            var index = 0;
            foreach (var otherWorkout in otherWorkouts)
            {
                if (otherWorkout.GroupId == groupId)
                {
                    break;
                }
                index++;
            }
            var workoutToDelete = otherWorkouts[index];
            Task.Run(async () =>
            {
                var wo = workoutToDelete.MirrorWorkout;
                // The order matters: histories are completed and shadow entries are written before
                // DeleteWorkout, because both read the workout and its exercises, which deletion
                // removes.
                await CompleteHistories(wo);
                // Records the workout's GlobalId and each exercise's GlobalId in the shadow
                // repository, stamped with the current UTC ticks.
                await shadowRepo.UpdateWorkouts(new ShadowWorkout
                {
                    GlobalId = wo.GlobalId,
                    LastModifiedUTC = DateTime.UtcNow.Ticks
                });
                var fullWo = await workoutRepo.GetGroup(groupId);
                if (fullWo.Exercises != null && fullWo.Exercises.Count > 0)
                {
                    await shadowRepo.UpdateExercises(fullWo.Exercises.Select(exe => new ShadowExercise
                    {
                        GlobalId = exe.GlobalId,
                        LastModifiedUTC = DateTime.UtcNow.Ticks
                    }));
                }
                await workoutRepo.DeleteWorkout(groupId);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Looks the item up again by GroupId instead of reusing the index. If it is
                    // gone, FirstOrDefault gives null and Remove simply returns false.
                    OtherWorkouts.Remove(OtherWorkouts.FirstOrDefault(w => w.GroupId == groupId));
                    OnPropertyChanged(nameof(WorkoutButtonsRowSpan));
                    OnPropertyChanged(nameof(IsWorkoutSettingsModeWithOtherWorkout));
                });
            });
        }

        /// <summary>
        /// Closes an ongoing run of a workout that is being deleted. It marks the history finished,
        /// copies the total time, and records the elapsed time of the interrupted phase as warmup,
        /// rest or set; nothing happens without a current history id.
        /// </summary>
        private async Task CompleteHistories(Workout wo)
        {
            if (wo.CurrentWorkoutHistoryId.HasValue)
            {
                var woHistory = await workoutHistoryRepo.GetWorkoutHistoryOnly(wo.CurrentWorkoutHistoryId.Value);
                woHistory.IsOngoing = false;
                woHistory.SetNumOfExercises(wo);
                woHistory.THour = wo.THour;
                woHistory.TMin1 = wo.TMin1;
                woHistory.TMin2 = wo.TMin2;
                woHistory.TSec1 = wo.TSec1;
                woHistory.TSec2 = wo.TSec2;
                string hr = wo.Hour.ToString();
                string min = $"{wo.Min1}{wo.Min2}";
                string sec = $"{wo.Sec1}{wo.Sec2}";
                // With no exercises or no current index the run was still in warmup, so the clock
                // digits become the warmup time. Goal reached uses >= here, so elapsed time equal
                // to the goal counts as reached.
                if (wo.Exercises == null || wo.CurrentExerciseIndex == null || wo.Exercises.Count == 0)
                {
                    woHistory.WarmupHr = hr;
                    woHistory.WarmupMin = min;
                    woHistory.WarmupSec = sec;
                    woHistory.WarmupGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                }
                else if (wo.CurrentExerciseHistoryId.HasValue)
                {
                    var exHistory = await exerciseHistoryRepo.GetExerciseHistory(wo.CurrentExerciseHistoryId.Value);
                    // Converts the clock digits to seconds; 0:12:34 gives 4 + 30 + 120 + 600 + 0 =
                    // 754.
                    int addedSec = wo.Sec2 + 10 * wo.Sec1 + 60 * wo.Min2 + 600 * wo.Min1 + wo.Hour * 3600;
                    // Rest time and rest counts go to the rest fields. Otherwise the set time, the
                    // quantity entered so far and a set count are recorded; either way the
                    // exercise history is saved before the workout history.
                    if (wo.Exercises[wo.CurrentExerciseIndex.Value].IsCurrentlyRest)
                    {
                        exHistory.RestHr = hr;
                        exHistory.RestMin = min;
                        exHistory.RestSec = sec;
                        exHistory.RestGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                        woHistory.TRestSec += addedSec;
                        woHistory.NumOfRests++;
                    }
                    else
                    {
                        exHistory.SetHr = hr;
                        exHistory.SetMin = min;
                        exHistory.SetSec = sec;
                        exHistory.Quantity = wo.CurrentQuantity;
                        exHistory.SetGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                        woHistory.TSetSec += addedSec;
                        woHistory.NumOfSets++;
                    }
                    await exerciseHistoryRepo.UpdateExerciseHistory(exHistory);
                }
                // When Strava is enabled, the completed history is sent on the "StravaCreate"
                // message before it is saved here.
                if (IsStrava)
                {
                    MessagingCenter.Send(woHistory, "StravaCreate");
                }
                await workoutHistoryRepo.UpdateHistoryOnly(woHistory);
            }
        }

        /// <summary>
        /// Runs without being awaited by the caller. Any failure from Strava or the repository is
        /// logged and not rethrown, so callers never see it.
        /// </summary>
        public void CreateStravaActivity(WorkoutHistory woHistory)
        {
            Task.Run(async () =>
            {
                try
                {
                    var stravaGlobalId = await stravaService.CreateActivity(woHistory);
                    woHistory.HasStrava = string.IsNullOrWhiteSpace(stravaGlobalId);
                    await workoutHistoryRepo.UpdateHasStrava(woHistory);
                }
                catch (Exception e)
                {
                    LogUtil.LogException("FailCreateStravaActivity", e, null, true);
                }
            });
        }
    }
}
