/*
 * Backs a workout picker: LoadData fills Workouts off the UI thread, setting SelectedWorkout makes
 * that workout the one clockService holds, and DeleteWorkout removes a workout from storage and
 * from the list. Selecting first saves the workout clockService currently holds, loads the chosen
 * workout's stored workout and exercise histories, passes all three to clockService, stores the
 * group id in settings and navigates. Deleting first closes any open history of the workout
 * through CompleteHistories, records shadow entries, then deletes it. Repository work runs inside
 * Task.Run, and each change to the view-facing properties is posted back to the main thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Views;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class WorkoutSelectionViewModel : ABaseViewModel
    {
        private ObservableCollection<WorkoutViewModel> workouts = new ObservableCollection<WorkoutViewModel>();
        private WorkoutViewModel selectedWorkout;
        /// <summary>
        /// Chooses the navigation after a selection: WorkoutSelectionAfterDeletion pushes a new
        /// MainPage, any other value pops this page.
        /// </summary>
        public WorkoutSetupPageOrigin Origin { get; set; }

        public WorkoutSelectionViewModel()
        {
        }

        public ObservableCollection<WorkoutViewModel> Workouts
        {
            get { return workouts; }
            set
            {
                // Replacing the collection also raises IsWorkoutListEmpty, which is derived from
                // its count.
                workouts = value;
                OnPropertyChanged(nameof(Workouts));
                OnPropertyChanged(nameof(IsWorkoutListEmpty));
            }
        }

        public bool IsWorkoutListEmpty
        {
            get
            {
                return workouts.Count == 0;
            }
        }

        public WorkoutViewModel SelectedWorkout
        {
            get { return selectedWorkout; }
            set
            {
                selectedWorkout = value;
                // Setting null only stores it; no log, save or navigation happens.
                if (selectedWorkout != null)
                {
                    LogUtil.LogEvent("SelectWorkout", new System.Collections.Generic.Dictionary<string, string> { { "WorkoutName", selectedWorkout.WorkoutName } }, true);
                    Task.Run(async () =>
                    {
                        if (clockService.GetCurrentWorkout() != null)
                        {
                            await workoutRepo.UpdateGroupAndExercises(clockService.GetCurrentWorkout());
                        }
                        // Uses the Workout kept by the chosen WorkoutViewModel, read from the
                        // value captured when the setter ran.
                        Workout newWorkout = value.MirrorWorkout;
                        WorkoutHistory woHistory = null;
                        // A stored history id that fails to load is cleared on the workout, so
                        // clockService receives null for that history instead of the exception
                        // ending the task.
                        if (newWorkout.CurrentWorkoutHistoryId != null)
                        {
                            try
                            {
                                woHistory = await workoutHistoryRepo.GetWorkoutHistoryOnly((int)newWorkout.CurrentWorkoutHistoryId);
                            }
                            catch (Exception)
                            {
                                newWorkout.CurrentWorkoutHistoryId = null;
                            }

                        }
                        ExerciseHistory exHistory = null;
                        if (newWorkout.CurrentExerciseHistoryId != null)
                        {
                            try
                            {
                                exHistory = await exerciseHistoryRepo.GetExerciseHistory((int)newWorkout.CurrentExerciseHistoryId);
                            }
                            catch (Exception)
                            {
                                newWorkout.CurrentExerciseHistoryId = null;
                            }
                        }
                        clockService.SetCurrentWorkout(newWorkout, woHistory, exHistory);

                        settingsRepo.Get().CurrentGroupId = newWorkout.GroupId;
                        await settingsRepo.SaveSettingsAsync();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The navigation tasks are not awaited, so this try only catches
                            // exceptions thrown before they return; those are swallowed. The
                            // SelectedWorkout change is raised after navigation starts.
                            try
                            {
                                if (Origin == WorkoutSetupPageOrigin.WorkoutSelectionAfterDeletion)
                                {
                                    App.Current.MainPage.Navigation.PushAsync(new MainPage());
                                }
                                else
                                {
                                    App.Current.MainPage.Navigation.PopAsync();
                                }
                                OnPropertyChanged(nameof(SelectedWorkout));
                            }
                            catch (Exception)
                            {
                            }
                        });
                    });
                }
            }
        }

        public void LoadData()
        {
            Task.Run(async () =>
            {
                ObservableCollection<WorkoutViewModel> result = new ObservableCollection<WorkoutViewModel>();
                // Passes the group id of the workout clockService currently holds, which must be
                // set by then. The collection is filled off-thread and assigned in one step.
                var workoutList = await workoutRepo.GetNonCurrentWorkoutWithExercises(
                    clockService.GetCurrentWorkout().GroupId);
                foreach (var wk in workoutList)
                {
                    WorkoutViewModel workoutViewModel = new WorkoutViewModel(wk);
                    result.Add(workoutViewModel);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Workouts = result;
                    OnPropertyChanged(nameof(IsWorkoutListEmpty));
                });
            });
        }

        public void DeleteWorkout(int groupId)
        {
            // compute the index
            int index = 0;
            // Finds the first workout with this groupId. The caller must pass a group id present
            // in the list, because the result is used as an index directly.
            foreach (WorkoutViewModel workout in workouts)
            {
                if (workout.GroupId == groupId)
                {
                    break;
                }
                index++;
            }
            var workoutToDelete = workouts[index];
            Task.Run(async () =>
            {
                Workout mirrorWorkout = workoutToDelete.MirrorWorkout;
                // Any open history is closed first, while the workout still exists; each shadow
                // record is stamped with the current UTC time in ticks.
                await CompleteHistories(mirrorWorkout);
                await shadowRepo.UpdateWorkouts(
                    new ShadowWorkout[]
                    {
                        new ShadowWorkout { GlobalId = mirrorWorkout.GlobalId, LastModifiedUTC = DateTime.UtcNow.Ticks }
                    }
                );
                // Re-reads the group from the repository to get the exercises whose shadow records
                // are stamped.
                Workout wo = await workoutRepo.GetGroup(groupId);
                if (wo.Exercises != null && wo.Exercises.Count > 0)
                {
                    await shadowRepo.UpdateExercises(wo.Exercises.Select(exe =>
                        new ShadowExercise { GlobalId = exe.GlobalId, LastModifiedUTC = DateTime.UtcNow.Ticks }));
                }

                await workoutRepo.DeleteWorkout(groupId);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Removes by group id; if nothing matches, FirstOrDefault yields null and
                    // Remove does nothing. IsWorkoutListEmpty is raised by hand because Remove
                    // does not go through the Workouts setter.
                    Workouts.Remove(Workouts.FirstOrDefault(w => w.GroupId == groupId));
                    OnPropertyChanged(nameof(IsWorkoutListEmpty));
                });
            });
        }

        /// <summary>
        /// Does nothing without a workout history id. Otherwise marks that history not ongoing,
        /// copies the exercise count and the T fields, and writes the clock's hour, minute and
        /// second digits as the time of the step in progress.
        /// </summary>
        private async Task CompleteHistories(Workout wo)
        {
            if (wo.CurrentWorkoutHistoryId.HasValue)
            {
                WorkoutHistory woHistory = await workoutHistoryRepo.GetWorkoutHistoryOnly(wo.CurrentWorkoutHistoryId.Value);
                woHistory.IsOngoing = false;
                woHistory.SetNumOfExercises(wo);
                woHistory.THour = wo.THour;
                woHistory.TMin1 = wo.TMin1;
                woHistory.TMin2 = wo.TMin2;
                woHistory.TSec1 = wo.TSec1;
                woHistory.TSec2 = wo.TSec2;
                // Minutes and seconds are each two digit fields joined as text. Example: Min1 2
                // and Min2 5 give "25".
                string hr = wo.Hour.ToString();
                string min = $"{wo.Min1}{wo.Min2}";
                string sec = $"{wo.Sec1}{wo.Sec2}";
                // No exercises or no current exercise index: the time is stored as warmup time.
                // Each goal flag means TotalProgressSec has reached MaxTotalProgressSec.
                if (wo.Exercises == null || !wo.CurrentExerciseIndex.HasValue || wo.Exercises.Count == 0)
                {
                    woHistory.WarmupHr = hr;
                    woHistory.WarmupMin = min;
                    woHistory.WarmupSec = sec;
                    woHistory.WarmupGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                }
                else if (wo.CurrentExerciseHistoryId.HasValue)
                {
                    ExerciseHistory exHistory = await exerciseHistoryRepo.GetExerciseHistory(wo.CurrentExerciseHistoryId.Value);
                    // Example: Hour 1, Min1 2, Min2 5, Sec1 3, Sec2 0 gives 3600 + 1200 + 300 + 30
                    // = 5130 seconds.
                    int elapsedSec = wo.Sec2 + 10 * wo.Sec1 + 60 * wo.Min2 + 600 * wo.Min1 + wo.Hour * 3600;
                    // The current exercise's rest state decides which exercise-history fields get
                    // the time and which workout total and counter grow.
                    if (wo.Exercises[wo.CurrentExerciseIndex.Value].IsCurrentlyRest)
                    {
                        exHistory.RestHr = hr;
                        exHistory.RestMin = min;
                        exHistory.RestSec = sec;
                        exHistory.RestGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                        woHistory.TRestSec += elapsedSec;
                        woHistory.NumOfRests++;
                    }
                    else
                    {
                        exHistory.SetHr = hr;
                        exHistory.SetMin = min;
                        exHistory.SetSec = sec;
                        exHistory.Quantity = wo.CurrentQuantity;
                        exHistory.SetGoalReached = wo.TotalProgressSec >= wo.MaxTotalProgressSec;
                        woHistory.TSetSec += elapsedSec;
                        woHistory.NumOfSets++;
                    }
                    // With exercises but no current exercise history id, only the workout history
                    // below is saved.
                    await exerciseHistoryRepo.UpdateExerciseHistory(exHistory);
                }
                await workoutHistoryRepo.UpdateHistoryOnly(woHistory);
            }
        }
    }
}
