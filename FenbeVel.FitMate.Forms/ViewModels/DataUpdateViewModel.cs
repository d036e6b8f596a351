/*
 * Stepwise database migrations, one method per target version. Each method loads records through
 * the repositories, rewrites fields in memory and saves them back through the matching UpgradeToVn
 * repository call. V1 assigns new GlobalIds and colours and links histories to workouts and
 * exercises. V2 fills blank names and a default warmup. V3 stamps modification times and computes
 * duration estimates. V4 delegates entirely to the repositories. Every method catches and logs its
 * own exceptions without rethrowing, so a failed step completes the awaited task normally, and
 * writes already made before the failure are not undone here.
 */
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Utils;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class DataUpdateViewModel : ABaseViewModel
    {
        public async Task UpgradeDatabaseToV1()
        {
            try
            {
                // Both sets are loaded before anything is saved, so history matching below uses
                // the new workout and exercise ids assigned in this run.
                var retrievedWorkouts = await workoutRepo.GetWorkoutsWithExercises();
                var retrievedWorkoutHistories = await workoutHistoryRepo.GetWorkoutHistoriesWithChildren();

                var random = new Random();
                // These lookups link histories to workouts. A later workout with the same
                // GroupName overwrites an earlier one in nameToWorkout, and the same holds for
                // exercise names within a workout.
                var nameToWorkout = new Dictionary<string, Models.Workout>();
                var currentWOHistoryToWorkout = new Dictionary<int, Models.Workout>();
                var woNameToExercises = new Dictionary<string, Dictionary<string, Models.Exercise>>();
                foreach (var eachWorkout in retrievedWorkouts)
                {
                    // "N" formats the Guid as 32 hex digits without hyphens.
                    eachWorkout.GlobalId = Guid.NewGuid().ToString("N");
                    eachWorkout.ColorCode = Constants.DefaultColorCodes[random.Next(Constants.DefaultColorCodes.Length)];

                    if (eachWorkout.Exercises != null)
                    {
                        var exerciseDict = new Dictionary<string, Models.Exercise>();
                        foreach (var eachExercise in eachWorkout.Exercises)
                        {
                            eachExercise.GlobalId = Guid.NewGuid().ToString("N");
                            eachExercise.WorkoutGlobalId = eachWorkout.GlobalId;
                            // One random index picks both the exercise colour and its rest colour,
                            // keeping the pair aligned. This requires DefaultRestColorCodes to
                            // have at least as many entries as DefaultColorCodes.
                            var randomIndex = random.Next(Constants.DefaultColorCodes.Length);
                            eachExercise.ColorCode = Constants.DefaultColorCodes[randomIndex];
                            eachExercise.RestColorCode = Constants.DefaultRestColorCodes[randomIndex];
                            exerciseDict[eachExercise.ExerciseName] = eachExercise;
                        }
                        // Exercises are saved per workout before the workouts themselves are saved
                        // after the loop.
                        await exerciseRepo.UpgradeToV1(eachWorkout.Exercises);
                        woNameToExercises[eachWorkout.GroupName] = exerciseDict;
                    }

                    // this is to help populate workout color
                    nameToWorkout[eachWorkout.GroupName] = eachWorkout;

                    // A workout's current history id lets its in-progress history be matched by
                    // id, ahead of the name match below.
                    if (eachWorkout.CurrentWorkoutHistoryId != null)
                        currentWOHistoryToWorkout[eachWorkout.CurrentWorkoutHistoryId.Value] = eachWorkout;
                }
                await workoutRepo.UpgradeToV1(retrievedWorkouts);

                // Every history matching no workout shares this one generated workout id and
                // colour. Likewise, every round matching no exercise shares the single exercise id
                // and colour pair below.
                var lastResortWorkoutGlobalId = Guid.NewGuid().ToString("N");
                var lastResortColorCode = Constants.DefaultColorCodes[random.Next(Constants.DefaultColorCodes.Length)];
                var lastResortExerciseGlobalId = Guid.NewGuid().ToString("N");
                var randomIndex2 = random.Next(Constants.DefaultColorCodes.Length);
                var lastResortExColorCode = Constants.DefaultColorCodes[randomIndex2];
                var lastResortExRestColorCode = Constants.DefaultRestColorCodes[randomIndex2];

                foreach (var eachWorkoutHistory in retrievedWorkoutHistories)
                {
                    eachWorkoutHistory.GlobalId = Guid.NewGuid().ToString("N");
                    
                    Dictionary<string, Models.Exercise> exerciseDict = null;
                    Models.Workout aMatchingWorkout = null;
                    // Matching order is history id first, then workout name, then the shared
                    // fallback. In the fallback case exerciseDict stays null, so every round of
                    // that history gets the fallback exercise values.
                    if (currentWOHistoryToWorkout.TryGetValue(eachWorkoutHistory.HistoryId, out aMatchingWorkout))
                    {
                        eachWorkoutHistory.ColorCode = aMatchingWorkout.ColorCode;
                        eachWorkoutHistory.WorkoutGlobalId = aMatchingWorkout.GlobalId;
                        woNameToExercises.TryGetValue(aMatchingWorkout.GroupName, out exerciseDict);
                    }
                    else
                        if (nameToWorkout.TryGetValue(eachWorkoutHistory.WorkoutName, out aMatchingWorkout))
                    {
                        eachWorkoutHistory.ColorCode = aMatchingWorkout.ColorCode;
                        eachWorkoutHistory.WorkoutGlobalId = aMatchingWorkout.GlobalId;
                        woNameToExercises.TryGetValue(aMatchingWorkout.GroupName, out exerciseDict);
                    }
                    else
                    {
                        eachWorkoutHistory.ColorCode = lastResortColorCode;
                        eachWorkoutHistory.WorkoutGlobalId = lastResortWorkoutGlobalId;
                    }

                    if (eachWorkoutHistory.Rounds != null)
                    {
                        foreach (var eachExerciseHistory in eachWorkoutHistory.Rounds)
                        {
                            eachExerciseHistory.GlobalId = Guid.NewGuid().ToString("N");
                            eachExerciseHistory.WorkoutHistoryGlobalId = eachWorkoutHistory.GlobalId;

                            Models.Exercise aMatchingExercise = null;
                            // Rounds are matched to exercises by RoundName against ExerciseName
                            // within the matched workout only.
                            if (exerciseDict != null &&
                                exerciseDict.TryGetValue(eachExerciseHistory.RoundName, out aMatchingExercise))
                            {
                                eachExerciseHistory.ColorCode = aMatchingExercise.ColorCode;
                                eachExerciseHistory.RestColorCode = aMatchingExercise.RestColorCode;
                                eachExerciseHistory.ExerciseGlobalId = aMatchingExercise.GlobalId;
                            }
                            else
                            {
                                eachExerciseHistory.ColorCode = lastResortExColorCode;
                                eachExerciseHistory.RestColorCode = lastResortExRestColorCode;
                                eachExerciseHistory.ExerciseGlobalId = lastResortExerciseGlobalId;
                            }
                        }
                        // Each history's rounds are saved as they are processed, and all histories
                        // are saved together once the loop ends.
                        await exerciseHistoryRepo.UpgradeToV1(eachWorkoutHistory.Rounds);
                    }
                }
                await workoutHistoryRepo.UpgradeToV1(retrievedWorkoutHistories);

                LogUtil.LogEvent("UpgradeDatabaseDone", new Dictionary<string, string>
                {
                    { "Version", 4.ToString() }
                });
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailUpgradeDatabase", ex);
            }
        }

        public async Task UpgradeDatabaseToV2()
        {
            try
            {
                var allWorkouts = await workoutRepo.GetWorkoutsWithExercises();
                foreach (var eachWorkout in allWorkouts)
                {
                    var changed = false;
                    // Only blank names are replaced. A workout that already has a name keeps it.
                    if (string.IsNullOrWhiteSpace(eachWorkout.GroupName))
                    {
                        // HAS TO BE WORKOUTNAME
                        eachWorkout.GroupName = SecondSetupViewModel.GenerateWorkoutName();
                        changed = true;
                    }

                    // Warmup is switched on only for workouts with no warmup and no exercises. For
                    // example, a workout with HasWarmupTime false and an empty exercise list
                    // becomes HasWarmupTime true, WarmupMin2 1 and TotalWarmupSec 60.
                    if (!eachWorkout.HasWarmupTime)
                    {
                        // THERE IS NO EXERCISE CAN BE LOADED
                        if (eachWorkout.Exercises == null || eachWorkout.Exercises.Count == 0)
                        {
                            // ENABLE WORKOUT WARMUP
                            eachWorkout.HasWarmupTime = true;
                            eachWorkout.WarmupMin2 = 1;
                            eachWorkout.TotalWarmupSec = 60;
                            changed = true;
                        }
                    }

                    // Workouts left unchanged by both checks are not written back.
                    if (changed)
                        await workoutRepo.UpgradeToV2(eachWorkout);
                }

                LogUtil.LogEvent("UpgradeDatabaseDoneV2", null);
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailUpgradeDatabaseV2", ex);
            }
        }

        public async Task UpgradeDatabaseToV3()
        {
            try
            {
                var allWorkouts = await workoutRepo.GetWorkoutsWithExercises();
                foreach (var eachWorkout in allWorkouts)
                {
                    // UtcNow is read separately for each record, so the stamps within one run can
                    // differ slightly.
                    eachWorkout.LastModifiedUTC = DateTime.UtcNow.Ticks;

                    // The estimate is the warmup (if enabled) plus each exercise's set time and
                    // its rest time unless NoRest is set. For example, a 60 s warmup, exercise A
                    // with a 30 s set and 15 s rest, and exercise B with a 45 s set and NoRest
                    // give 60 + 30 + 15 + 45 = 150.
                    var estSec = 0;
                    if (eachWorkout.HasWarmupTime)
                    {
                        estSec += eachWorkout.TotalWarmupSec;
                    }

                    if (eachWorkout.Exercises != null)
                    {
                        foreach (var eachExercise in eachWorkout.Exercises)
                        {
                            eachExercise.LastModifiedUTC = DateTime.UtcNow.Ticks;
                            estSec += eachExercise.TotalSetSec;
                            if (!eachExercise.NoRest)
                                estSec += eachExercise.TotalRestSec;
                            // Each exercise is saved individually inside the loop, before its
                            // workout is saved.
                            await exerciseRepo.UpgradeToV3(eachExercise);
                        }
                    }
                    
                    eachWorkout.EstimateTotalWorkoutSec = estSec;
                    
                    await workoutRepo.UpgradeToV3(eachWorkout);
                }

                var workoutHistories = await workoutHistoryRepo.GetWorkoutHistoriesWithChildren();
                foreach (Models.WorkoutHistory eachWorkoutHistory in workoutHistories)
                {
                    eachWorkoutHistory.LastModifiedUTC = DateTime.UtcNow.Ticks;
                    // Histories with null or empty Rounds skip the round update but are still
                    // stamped and included in the final save.
                    if (eachWorkoutHistory.Rounds != null && eachWorkoutHistory.Rounds.Count > 0)
                    {
                        foreach (var each in eachWorkoutHistory.Rounds)
                        {
                            each.LastModifiedUTC = DateTime.UtcNow.Ticks;
                        }
                        await exerciseHistoryRepo.UpgradeToV3(eachWorkoutHistory.Rounds);
                    }
                }
                await workoutHistoryRepo.UpgradeToV3(workoutHistories);

                LogUtil.LogEvent("UpgradeDatabaseDoneV3", null);
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailUpgradeDatabaseV3", ex);
            }
        }

        public async Task UpgradeDatabaseToV4()
        {
            try
            {
                // The four repositories are upgraded in this fixed order. An exception in one
                // skips the rest and goes to the catch.
                await workoutRepo.UpgradeToV4();
                await exerciseRepo.UpgradeToV4();
                await exerciseHistoryRepo.UpgradeToV4();
                await workoutHistoryRepo.UpgradeToV4();

                LogUtil.LogEvent("UpgradeDatabaseDoneV4", null);
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailUpgradeDatabaseV4", ex);
            }
        }
    }
}
