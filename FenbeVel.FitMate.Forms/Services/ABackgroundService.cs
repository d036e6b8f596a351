/*
 * Runs a workout timer. A background task polls a stopwatch about every 100 ms and turns the
 * elapsed time into whole tenth-of-second steps. It advances digit counters held in the clock
 * state service. Each time the tenth digit wraps, the total-time digits advance and ProgressUpdate
 * compares the phase's progress with its goal to play cues, speak announcements, or move between
 * warmup, set and rest, writing exercise and workout history as it goes. StartThread must run
 * before ticks flow. Start and Stop toggle the running flag that both OnTickTimer and RunClock
 * check, and Reset stops, waits for the loop, commits pending history and clears the clock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Services
{
	public abstract class ABackgroundService : IBackgroundService
	{
		/// <summary>
		/// Created by StartThread and cancelled then cleared by StopThread; its token ends the
		/// RunClock loop.
		/// </summary>
		protected CancellationTokenSource cancelSource;

		/// <summary>
		/// The task running RunClock; Reset awaits it while unfinished so no tick changes state
		/// during the history commit that follows.
		/// </summary>
		Task runningWatchTask;

		/// <summary>
		/// Callback RunClock invokes with the number of 100 ms steps; StartThread points it at
		/// OnTickTimer, and invoking it while null throws.
		/// </summary>
		protected Func<long, Task> onTick;

		protected readonly IClockStateService clockService;
		protected readonly INotificationService notificationService;
		readonly ISettingsRepository settingsRepo;
		protected readonly IExerciseHistoryRepository exHistoryRepo;
		protected readonly IWorkoutHistoryRepository woHistoryRepo;
		readonly IStravaService stravaService;

		public abstract void SetScreenTimeOutDisable();

		public virtual void Start()
		{
			clockService.SetIsRunning(true);
		}

		public virtual void Stop(bool manual = false)
		{
			clockService.SetIsRunning(false);
		}


		/// <summary>
		/// Resolves every dependency from DependencyService, so all of them must be registered
		/// before a subclass is constructed.
		/// </summary>
		public ABackgroundService()
		{
			clockService = DependencyService.Get<IClockStateService>();
			notificationService = DependencyService.Get<INotificationService>();
			stravaService = DependencyService.Get<IStravaService>();
			settingsRepo = DependencyService.Get<ISettingsRepository>();
			exHistoryRepo = DependencyService.Get<IExerciseHistoryRepository>();
			woHistoryRepo = DependencyService.Get<IWorkoutHistoryRepository>();
		}

		/// <summary>
		/// Ripple carry through the total-time digits: a digit reading 0 right after its increment
		/// is taken as a wrap and carries into the next larger digit, up to the hour.
		/// </summary>
		void IncrementTotalTime()
		{
			clockService.IncrementTSec2();

			if (clockService.GetTSec2() == 0)
			{
				clockService.IncrementTSec1();

				if (clockService.GetTSec1() == 0)
				{
					clockService.IncrementTMin2();

					if (clockService.GetTMin2() == 0)
					{
						clockService.IncrementTMin1();

						if (clockService.GetTMin1() == 0)
						{
							clockService.IncrementTHour();
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless the clock is running. Runs numOfIteration tenth steps, carrying into
		/// seconds, minutes and hours, then sends one message naming the largest unit that changed.
		/// Example: tenth at 8 and three steps gives 9, 0 (wrap, second work), 1, so "UpdateSec" is
		/// sent. Zero steps still sends "UpdateTenth".
		/// </summary>
		protected async Task OnTickTimer(long numOfIteration)
		{
			if (!clockService.GetIsRunning()) return;

			var secChanged = false;
			var minChanged = false;
			var hourChanged = false;

			for (int i = 0; i < numOfIteration; i++)
			{
				clockService.IncrementTenth();

				if (clockService.GetTenth() == 0)
				{
					clockService.IncrementSec2();

					if (clockService.GetSec2() == 0)
					{
						clockService.IncrementSec1();

						if (clockService.GetSec1() == 0)
						{
							clockService.IncrementMin2();

							if (clockService.GetMin2() == 0)
							{
								clockService.IncrementMin1();

								if (clockService.GetMin1() == 0)
								{
									clockService.IncrementHour();

									hourChanged = true;
								}
							}

							// Set whenever Sec1 wraps, even when the hour also changed.
							minChanged = true;
						}
					}

					secChanged = true;

					// Total time and progress checks run once per whole second inside the loop, so
					// a batch covering several seconds checks each one.
					IncrementTotalTime();

					await ProgressUpdate();
				}
			}

			// Only the coarsest change is reported; hour wins over minute, minute over second.
			if (hourChanged)
			{
				MessagingCenter.Send<IBackgroundService>(this, "UpdateHour");
			}
			else if (minChanged)
			{
				MessagingCenter.Send<IBackgroundService>(this, "UpdateMin");
			}
			else if (secChanged)
			{
				MessagingCenter.Send<IBackgroundService>(this, "UpdateSec");
			}
			else
			{
				MessagingCenter.Send<IBackgroundService>(this, "UpdateTenth");
			}
		}

		/// <summary>
		/// timeDifference is progress minus goal. From 0 to 3 the goal counts as reached: auto-move
		/// or refresh. Below 0 it plays the ready cue in the last three seconds of goals of 10 s or
		/// more, otherwise handles announcements. Above 3 it announces and, with the app in the
		/// background, sends reminders at exactly 300 and 600 seconds past the goal and stops at
		/// 900.
		/// </summary>
		async Task ProgressUpdate()
		{
			var currentWorkout = clockService.GetCurrentWorkout();
			var maxTimer = currentWorkout.MaxTotalProgressSec;
			var timeDifference = currentWorkout.TotalProgressSec - maxTimer;

			if (timeDifference <= 3)
			{
				// Currently Active
				if (timeDifference >= 0)
				{
					// Check if AutoMoveNext is on
					if (currentWorkout.CurrentAutoMoveNext)
					{
						await MoveNext();
					}
					else
					{
						MessagingCenter.Send<IBackgroundService>(this, "UpdateStateDisplay");
					}
				}
				else
				{
					// Play Sound
					if (maxTimer >= 10 && timeDifference >= -3)
					{
						// Settings are read on each call; the sound flag is the inverse of
						// SilentMode.
						notificationService.PlayReady(!(await settingsRepo.GetAsync()).SilentMode);
					}
					else
					{
						if (currentWorkout.CurrentAnnouncement != 0)
						{
							// During a set this indexes with CurrentExerciseIndex.Value, so an
							// index must be present.
							if (clockService.GetProgress() == ProgressType.Set && currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].SetAnnouncementType == ExerciseSetAnnouncementType.QuantityStep)
							{
								// Quantity counting starts after a 5-second offset. Example:
								// announcement 3 and progress 11 gives (11-5)=6, 6%3==0, so "2" is
								// spoken.
								if (currentWorkout.TotalProgressSec > 5 && (currentWorkout.TotalProgressSec - 5) % currentWorkout.CurrentAnnouncement == 0)
								{
									this.notificationService.SpeakWords(((currentWorkout.TotalProgressSec - 5) / currentWorkout.CurrentAnnouncement).ToString());
								}
							}
							else
							{
								if ((currentWorkout.TotalProgressSec % currentWorkout.CurrentAnnouncement) == 0)
								{
									AnnounceTime(currentWorkout);
								}
							}
						}
					}
				}
			}
			else
			{
				if (currentWorkout.CurrentAnnouncement != 0 && (currentWorkout.TotalProgressSec % currentWorkout.CurrentAnnouncement) == 0)
				{
					AnnounceTime(currentWorkout);
				}
				else
				{
					// Reminder thresholds are exact matches, so each fires only on the second it
					// is reached.
					if (this.settingsRepo.Get().IsInBackground)
					{
						if (timeDifference == 300)
						{
							this.notificationService.StillThereNotification(1);
						}
						else if (timeDifference == 600)
						{
							this.notificationService.StillThereNotification(2);
						}
						else if (timeDifference == 900)
						{
							// Stop clears the running flag, which ends both OnTickTimer and the
							// RunClock loop.
							this.notificationService.ForceStopNotification();

							// Call the stop function
							Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds spoken time from resource words. Example: 125 s gives minute 2, seconds 5, so "2
		/// Minutes 5 Seconds"; 60 gives "1 Minute". A seconds-only string starts with a space.
		/// </summary>
		void AnnounceTime(Workout currentWorkout)
		{
			var minute = currentWorkout.TotalProgressSec / 60;
			var seconds = currentWorkout.TotalProgressSec % 60;

			String words = "";

			if (minute > 0)
			{
				words = words + minute.ToString() + ' ' + (minute > 1 ? AppResources.Minutes : AppResources.Minute);
			}

			if (seconds > 0)
			{
				words = words + ' ' + seconds.ToString() + ' ' + AppResources.Seconds;
			}

			this.notificationService.SpeakWords(words);
		}

		/// <summary>
		/// Dispatches by phase. Warmup commits warmup history, then completes the workout if there
		/// are no exercises or starts the first one. Set goes to rest or the next exercise, and
		/// Rest commits and advances. Any other phase only sends the refresh messages.
		/// </summary>
		public async Task MoveNext()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			var currentProgressType = this.clockService.GetProgress();

			if (currentProgressType == ProgressType.Warmup)
			{
				await this.CommitWarmupHistory();
				if (currentWorkout.Exercises == null || currentWorkout.Exercises.Count == 0)
				{
					await this.CompleteWorkout(true);
				}
				else
				{
					await this.MoveToNextExerciseAndCreateExerciseHistory(true);
				}
			}
			else if (currentProgressType == ProgressType.Set)
			{
				await this.SetMoveNext();
			}
			else if (currentProgressType == ProgressType.Rest)
			{
				await this.CommitAndMoveToNextExercise();
			}

			MessagingCenter.Send<IBackgroundService>(this, "UpdateHour");
			MessagingCenter.Send<IBackgroundService>(this, "UpdateStateDisplay");
		}

		/// <summary>
		/// Exercises marked NoRest skip the rest phase and advance directly.
		/// </summary>
		async Task SetMoveNext()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			if (currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].NoRest)
			{
				await this.CommitAndMoveToNextExercise();
			}
			else
			{
				await this.MoveToRest();
			}
		}

		/// <summary>
		/// Commits the finished exercise first, then chooses the next step. Last exercise on the
		/// last set completes the workout, passing false because history was just committed.
		/// Circuit at its last exercise starts a new cycle. Station on its last set moves to the
		/// next exercise. Otherwise it advances within the cycle. Example: Station with 3 sets, at
		/// exercise 0 set 3, gives exercise 1, set 1.
		/// </summary>
		async Task CommitAndMoveToNextExercise()
		{
			await this.CommitExerciseHistory();
			var currentWorkout = this.clockService.GetCurrentWorkout();

			if (currentWorkout.CurrentExerciseIndex == currentWorkout.Exercises.Count - 1 && currentWorkout.CurrentWorkoutSet == currentWorkout.NumOfWorkoutSets)
			{
				await this.CompleteWorkout(false);
			}
			else if (currentWorkout.ExerciseOrder == ExerciseTrainingOrder.Circuit && currentWorkout.CurrentExerciseIndex == currentWorkout.Exercises.Count - 1)
			{
				await this.MoveToNextExerciseAndCreateExerciseHistory(true);
			}
			else if (currentWorkout.ExerciseOrder == ExerciseTrainingOrder.Station && currentWorkout.CurrentWorkoutSet == currentWorkout.NumOfWorkoutSets)
			{
				await this.MoveToNextExerciseAndCreateExerciseHistory(true);
			}
			else
			{
				await this.MoveToNextExerciseAndCreateExerciseHistory(false);
			}
		}

		/// <summary>
		/// Returns early when there is no current workout. Circuit keeps the set and moves to the
		/// next exercise, or starts the next set at exercise 0 on a new cycle. Station repeats the
		/// exercise with the next set, or moves to the next exercise at set 1 on a new cycle. The
		/// method then loads the exercise's goals, inserts a fresh ExerciseHistory and plays the
		/// set cue.
		/// </summary>
		async Task MoveToNextExerciseAndCreateExerciseHistory(bool nextWorkoutCycle)
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			if (currentWorkout == null)
			{
				return;
			}
			var nextExerciseIndex = 0;
			var nextWorkoutSet = 1;

			// Misc
			if (currentWorkout.CurrentExerciseIndex.HasValue && currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value] != null)
			{
				currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].IsCurrentlyRest = false;
			}

			// Determine what next exercise index and next workout set
			if (currentWorkout.ExerciseOrder == ExerciseTrainingOrder.Circuit)
			{
				if (nextWorkoutCycle)
				{
					nextWorkoutSet = currentWorkout.CurrentWorkoutSet + 1;
				}
				else
				{
					nextExerciseIndex = (currentWorkout.CurrentExerciseIndex ?? -1) + 1;
					nextWorkoutSet = currentWorkout.CurrentWorkoutSet;
				}
			}
			else
			{
				if (nextWorkoutCycle)
				{
					nextExerciseIndex = (currentWorkout.CurrentExerciseIndex ?? -1) + 1;
				}
				else
				{
					nextExerciseIndex = currentWorkout.CurrentExerciseIndex ?? 0;
					nextWorkoutSet = currentWorkout.CurrentWorkoutSet + 1;
				}
			}

			// Update
			currentWorkout.CurrentExerciseIndex = nextExerciseIndex;
			currentWorkout.CurrentWorkoutSet = nextWorkoutSet;
			currentWorkout.TotalProgressSec = 0;

			// If the slot is null, the new index and set are already stored but no goals or
			// history are set up.
			var nextExercise = currentWorkout.Exercises[nextExerciseIndex];
			if (nextExercise == null)
			{
				return;
			}
			currentWorkout.MaxTotalProgressSec = nextExercise.TotalSetSec;
			currentWorkout.CurrentAutoMoveNext = nextExercise.AutoMoveNextSet;
			currentWorkout.CurrentQuantity = nextExercise.QuantityGoal;
			nextExercise.IsCurrentlyRest = false;
			currentWorkout.CurrentAnnouncement = nextExercise.SetAnnouncement;

			var newExerciseHistory = new ExerciseHistory
			{
				StartTime = DateTime.UtcNow.Ticks,
				RoundName = nextExercise.ExerciseName,
				NoRest = nextExercise.NoRest,
				WorkoutSetNumber = currentWorkout.CurrentWorkoutSet,
				_HistoryId = currentWorkout.CurrentWorkoutHistoryId ?? 0,
				ColorCode = nextExercise.ColorCode,
				RestColorCode = nextExercise.RestColorCode,
				GlobalId = Guid.NewGuid().ToString("N"),
				WorkoutHistoryGlobalId = this.clockService.GetTempWorkoutHistory().GlobalId,
				ExerciseGlobalId = nextExercise.GlobalId,
				ExerciseOrder = nextExercise.ExerciseOrder,
				ExerciseTrainingOrder = currentWorkout.ExerciseOrder,
				Unit = nextExercise.Unit,
				Type = nextExercise.Type,
				QuantityGoal = nextExercise.QuantityGoal,
				SetGoalHr = nextExercise.SetHr,
				SetGoalMin = nextExercise.SetMin,
				SetGoalSec = nextExercise.SetSec,
				RestGoalHr = nextExercise.RestHr,
				RestGoalMin = nextExercise.RestMin,
				RestGoalSec = nextExercise.RestSec
			};

			await this.exHistoryRepo.InsertExerciseHistory(newExerciseHistory, false);

			// This temp record is the one the commit methods later fill and update.
			this.clockService.SetTempExerciseHistory(newExerciseHistory);

			this.clockService.ResetMainTime();
			this.notificationService.PlaySet(!(await settingsRepo.GetAsync()).SilentMode);
		}

		/// <summary>
		/// The set commit reads the clock's Hour, Min and Sec digits, so it runs before
		/// ResetMainTime; then the rest goal, auto-move and announcement replace the set values.
		/// </summary>
		async Task MoveToRest()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();

			await this.CommitSetOfExerciseHistory();

			currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].IsCurrentlyRest = true;
			currentWorkout.MaxTotalProgressSec = currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].TotalRestSec;
			currentWorkout.CurrentAutoMoveNext = currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].AutoMoveNextRest;
			currentWorkout.CurrentAnnouncement = currentWorkout.Exercises[currentWorkout.CurrentExerciseIndex.Value].RestAnnouncement;

			this.clockService.ResetMainTime();
			this.notificationService.PlayRest(!(await settingsRepo.GetAsync()).SilentMode);
		}

		/// <summary>
		/// Exercise history is committed, when asked, before the temp histories are cleared,
		/// because the commit reads them.
		/// </summary>
		async Task CompleteWorkout(bool toCommitExerciseHistory)
		{
			this.Stop();
			this.notificationService.PlayEnd(!(await settingsRepo.GetAsync()).SilentMode);

			this.clockService.GetCurrentWorkout().IsWorkoutRunEnd = true;

			if (toCommitExerciseHistory)
			{
				await this.CommitExerciseHistory();
			}
			await this.woHistoryRepo.CompleteWorkoutHistory(this.clockService.GetCurrentWorkout(), this.clockService.GetTempWorkoutHistory(), this.stravaService);
			this.clockService.SetTempWorkoutHistory(null);
			this.clockService.SetTempExerciseHistory(null);

			MessagingCenter.Send<IBackgroundService>(this, "UpdateSecondaryStateDisplay");
		}

		/// <summary>
		/// Stores warmup time as strings, minutes and seconds as two concatenated digits, e.g. Min1
		/// 0 and Min2 5 give "05". If the workout or its history is missing, it logs an event with
		/// workout details instead.
		/// </summary>
		async Task CommitWarmupHistory()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			var currentWorkoutHistory = this.clockService.GetTempWorkoutHistory();
			if (currentWorkout != null && currentWorkoutHistory != null)
			{
				currentWorkoutHistory.WarmupHr = currentWorkout.Hour.ToString();
				currentWorkoutHistory.WarmupMin = $"{currentWorkout.Min1}{currentWorkout.Min2}";
				currentWorkoutHistory.WarmupSec = $"{currentWorkout.Sec1}{currentWorkout.Sec2}";
				currentWorkoutHistory.WarmupGoalReached = currentWorkout.TotalProgressSec >= currentWorkout.MaxTotalProgressSec;

				await this.woHistoryRepo.UpdateHistoryOnly(currentWorkoutHistory);
			}
			else
			{
				var properties = new Dictionary<string, string> { { "WorkoutName", currentWorkout?.GroupName }, { "HasWarmup", currentWorkout?.HasWarmupTime.ToString() },
				{ "ExerciseCount", currentWorkout?.Exercises?.Count.ToString() }, { "SetCount", currentWorkout?.NumOfWorkoutSets.ToString() } };
				LogUtil.LogEvent("FailCommitWarmupHistory", properties, true);
			}
		}

		/// <summary>
		/// Runs only when both an exercise history id and an exercise index exist. The workout
		/// fills both temp records, and each is then saved.
		/// </summary>
		async Task CommitExerciseHistory()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			if (currentWorkout.CurrentExerciseHistoryId.HasValue)
			{
				if (currentWorkout.CurrentExerciseIndex.HasValue)
				{
					var exHistory = this.clockService.GetTempExerciseHistory();
					var woHistory = this.clockService.GetTempWorkoutHistory();
					currentWorkout.CompleteExerciseHistory(exHistory, woHistory);
					await this.exHistoryRepo.UpdateExerciseHistory(exHistory);
					await this.woHistoryRepo.UpdateHistoryOnly(woHistory);
				}
			}
		}

		/// <summary>
		/// Returns early without a workout or exercise history. secondDiff turns the digits into
		/// seconds, e.g. 1h 12m 34s gives 3600+600+120+30+4 = 4354, added to TSetSec. A missing
		/// workout history returns after the exercise record is already saved.
		/// </summary>
		async Task CommitSetOfExerciseHistory()
		{
			var currentWorkout = this.clockService.GetCurrentWorkout();
			var history = this.clockService.GetTempExerciseHistory();
			if (currentWorkout == null || history == null)
			{
				return;
			}

			// Update exercise history
			history.SetHr = currentWorkout.Hour.ToString();
			history.SetMin = $"{currentWorkout.Min1}{currentWorkout.Min2}";
			history.SetSec = $"{currentWorkout.Sec1}{currentWorkout.Sec2}";
			history.SetGoalReached = currentWorkout.TotalProgressSec >= currentWorkout.MaxTotalProgressSec;
			history.Quantity = currentWorkout.CurrentQuantity;
			await this.exHistoryRepo.UpdateExerciseHistory(history);

			// Update workout history
			var secondDiff = currentWorkout.Sec2 + currentWorkout.Sec1 * 10 + currentWorkout.Min2 * 60 + currentWorkout.Min1 * 600 + currentWorkout.Hour * 3600;
			var workoutHistory = this.clockService.GetTempWorkoutHistory();
			if (workoutHistory == null)
			{
				return;
			}
			workoutHistory.TSetSec += secondDiff;
			workoutHistory.NumOfSets += 1;
			await this.woHistoryRepo.UpdateHistoryOnly(workoutHistory);
		}

		/// <summary>
		/// The carried leftover keeps delays longer than 100 ms from losing time. Example: 250 ms
		/// elapsed gives 2 steps with 50 left; a next gap of 105 ms gives 155, so 1 step with 55
		/// left. The condition is checked after each tick, so at least one tick runs, and
		/// cancellation is seen only after the current delay.
		/// </summary>
		protected async Task RunClock(CancellationToken token)
		{
			long lastMs = 0;
			long nowMS = 0;
			var leftoverMs = 0L;

			var stopWatch = Stopwatch.StartNew();

			do
			{
				await Task.Delay(100);

				nowMS = stopWatch.ElapsedMilliseconds;
				long ts = nowMS - lastMs;
				lastMs = nowMS;
				ts = ts + leftoverMs;

				leftoverMs = ts % 100L;
				long numOfIteration = ts / 100L;

				await onTick.Invoke(numOfIteration);

			} while (!token.IsCancellationRequested && clockService.GetIsRunning());

			stopWatch.Stop();
		}

		/// <summary>
		/// Each call makes a new token source. Cancellation ends the loop, and
		/// OperationCanceledException from the loop is swallowed.
		/// </summary>
		public void StartThread()
		{
			cancelSource = new CancellationTokenSource();
			var token = cancelSource.Token;
			this.onTick = this.OnTickTimer;
			runningWatchTask = Task.Run(async () =>
			{
				try
				{
					await RunClock(token);
				}
				catch (OperationCanceledException) { }
			}, cancelSource.Token);
		}

		/// <summary>
		/// Clearing the source makes later calls do nothing until StartThread runs again.
		/// </summary>
		public void StopThread()
		{
			cancelSource?.Cancel();
			cancelSource = null;
		}

		/// <summary>
		/// Order matters: stop manually, wait for the loop, commit the current exercise, complete
		/// the workout history, then reset the clock and release sounds, so nothing ticks while
		/// history is written.
		/// </summary>
		public async Task Reset()
		{
			// Reset running
			this.clockService.GetCurrentWorkout().IsWorkoutRunEnd = false;
			if (clockService.GetIsRunning()) Stop(true);
			if (runningWatchTask != null && !runningWatchTask.IsCanceled && !runningWatchTask.IsCompleted)
			{
				await runningWatchTask;
			}

			if (this.clockService.GetTempExerciseHistory() != null)
			{
				await this.CommitExerciseHistory();
			}
			if (this.clockService.GetTempWorkoutHistory() != null)
			{
				await this.woHistoryRepo.CompleteWorkoutHistory(this.clockService.GetCurrentWorkout(), this.clockService.GetTempWorkoutHistory(), this.stravaService);
			}
			this.clockService.ResetClock();
			this.notificationService.ReleaseNotificationSounds();

			MessagingCenter.Send<IBackgroundService>(this, "UpdateHour");
			MessagingCenter.Send<IBackgroundService>(this, "UpdateStateDisplay");
			MessagingCenter.Send<IBackgroundService>(this, "UpdateSecondaryStateDisplay");
		}
	}
}
