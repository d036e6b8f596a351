/*
 * Synchronises locally stored workouts, their exercises, workout histories and their rounds with a
 * remote service by comparing local records against a separate shadow store. Each public entry
 * point loads local and shadow records (all of them, or only those modified since the stored
 * last-sync time) and sorts them into sets by whether a local record, a shadow or both exist. It
 * splits those sets into sync-down requests of bounded size, sends them, applies the server's
 * replies to the local and shadow stores, and gathers the ids the server asks for. Those ids
 * become sync-up requests built from the loaded local objects. Parents are processed before
 * children because newly inserted parents add their local ids to a shared global-to-local map that
 * child inserts read, and only the history sync advances the last-sync time.
 */
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenbeVel.FitMate.Forms.Utils
{
    /// <summary>
    /// Stateless helper: every method is static, and the only shared value is the request size
    /// limit, so all state between steps travels through parameters and the id maps created in the
    /// two entry points.
    /// </summary>
    public static class SyncUtil
    {
        /// <summary>
        /// Limit on distinct last-modified values per sync-down request, not on items: the split
        /// methods return the request unchanged when either the item count or the distinct-value
        /// count is at most this, so a request can still carry more than 100 items when many share
        /// a timestamp.
        /// </summary>
        private const int MAX_REQ_ITEM_SIZE = 100;

        /// <summary>
        /// Runs the workout and exercise half of a sync in a fixed order: classify, sync workouts
        /// down, apply, sync exercises down, apply, then upload what the server asked for. It reads
        /// LastSyncUTC but never writes it, so when it runs before SyncWorkoutAndExerciseHistories
        /// both halves filter local changes from the same starting time. Progress is reported from
        /// 0.03 to 0.4375 and only if a callback is given.
        /// </summary>
        public static async Task SyncWorkoutsAndExercises(ISettingsRepository settingsRepo,
                                                          IWorkoutRepository workoutRepo,
                                                          IExerciseRepository exerciseRepo,
                                                          IWorkoutHistoryRepository workoutHistoryRepo,
                                                          IExerciseHistoryRepository exerciseHistoryRepo,
                                                          IShadowRepository shadowRepo,
                                                          IAWSService awsService,
                                                          Action<string, double> progressUpdate = null)
        {
            progressUpdate?.Invoke(AppResources.Preparing, 0.03);

            var settings = await settingsRepo.GetAsync();
            var woSyncDownReq = new WorkoutSyncDownRequest();
            var exSyncDownReq = new ExerciseSyncDownRequest();
            // Global-to-local id maps shared with the response processors, which add entries for
            // records they insert so later child inserts can find their parent's local id.
            var workoutGlobalLocalIdMap = new Dictionary<string, int>();
            var exerciseGlobalLocalIdMap = new Dictionary<string, int>();

            List<Workout> workoutAndExercises;
            IEnumerable<ShadowWorkout> shadowWorkouts;
            IEnumerable<ShadowExercise> shadowExercises;
            // A stored last-sync time selects an incremental sync that sends only records and
            // shadows modified since then; without one, everything local and every shadow is sent.
            if (settings.LastSyncUTC.HasValue)
            {
                // a new exercise from the server may belong to a workout not modified here
                foreach (var wo in await workoutRepo.GetWorkoutsWithExercises())
                {
                    // Fills the map with every local workout, not just the modified ones, so an
                    // incoming exercise whose parent was untouched since the last sync can still
                    // be attached to it.
                    workoutGlobalLocalIdMap[wo.GlobalId] = wo.GroupId;
                }
                // The filter value is the Ticks of the stored time, the same unit that is later
                // written into StartUTCInclusive of the first request.
                workoutAndExercises = await workoutRepo.GetWorkoutsWithExercisesByMinLastModified(settings.LastSyncUTC.Value.Ticks);
                shadowWorkouts = await shadowRepo.GetWorkoutsByMinLastModified(settings.LastSyncUTC.Value.Ticks);
                shadowExercises = await shadowRepo.GetExercisesByMinLastModified(settings.LastSyncUTC.Value.Ticks);
            }
            else
            {
                workoutAndExercises = await workoutRepo.GetWorkoutsWithExercises();
                shadowWorkouts = await shadowRepo.GetWorkouts();
                shadowExercises = await shadowRepo.GetExercises();
            }
            // Shadows are indexed by GlobalId. Entries with a blank id are skipped because they
            // can never match a local record, and a duplicate id keeps the last shadow seen.
            var shadowWorkoutsDict = new Dictionary<string, ShadowWorkout>();
            foreach (var sw in shadowWorkouts)
            {
                if (!string.IsNullOrWhiteSpace(sw.GlobalId))
                {
                    shadowWorkoutsDict[sw.GlobalId] = sw;
                }
            }
            var shadowExercisesDict = new Dictionary<string, ShadowExercise>();
            foreach (var e in shadowExercises)
            {
                if (!string.IsNullOrWhiteSpace(e.GlobalId))
                {
                    shadowExercisesDict[e.GlobalId] = e;
                }
            }
            // Each local record goes into SetOneThree when a shadow with the same global id
            // exists, or into SetOne when none does. Shadows left in the dictionary after this
            // loop become SetThree.
            foreach (var wo in workoutAndExercises)
            {
                // Overwrites any preloaded entry with the same value, and in a full sync this is
                // the only place the map is filled before responses arrive.
                workoutGlobalLocalIdMap[wo.GlobalId] = wo.GroupId;
                var w = wo.ToTransportObject();
                if (shadowWorkoutsDict.ContainsKey(w.G))
                {
                    woSyncDownReq.WorkoutSetOneThree.Add(w);
                    // Removing the matched shadow is what leaves only shadow-only entries behind
                    // for SetThree and for the shadow deletion after the server replies.
                    shadowWorkoutsDict.Remove(w.G);
                }
                else
                {
                    woSyncDownReq.WorkoutSetOne.Add(w);
                }
                // Exercises can be null on a loaded workout, in which case it contributes no
                // exercise items.
                if (wo.Exercises != null)
                {
                    foreach (var ex in wo.Exercises)
                    {
                        exerciseGlobalLocalIdMap[ex.GlobalId] = ex.ExerciseId;
                        var e = ex.ToTransportObject();
                        if (shadowExercisesDict.ContainsKey(e.G))
                        {
                            exSyncDownReq.ExerciseSetOneThree.Add(e);
                            shadowExercisesDict.Remove(e.G);
                        }
                        else
                        {
                            exSyncDownReq.ExerciseSetOne.Add(e);
                        }
                    }
                }
            }
            // Example: local workouts A and B with shadows B and C give SetOne = [A], SetOneThree
            // = [B] and SetThree = [C].
            woSyncDownReq.WorkoutSetThree.AddRange(shadowWorkoutsDict.Values.Select(s => s.ToTransportObject()));
            exSyncDownReq.ExerciseSetThree.AddRange(shadowExercisesDict.Values.Select(s => s.ToTransportObject()));

            progressUpdate?.Invoke(AppResources.Preparing, 0.06125);

            // Either call may hand back the original request object itself when no split is
            // needed, so element 0 can be the same instance as woSyncDownReq.
            var woSyncDownReqs = ConstructWorkoutSyncDownRequest(woSyncDownReq);
            var exerciseSyncDownReqs = ConstructExerciseSyncDownRequest(exSyncDownReq);
            if (settings.LastSyncUTC.HasValue)
            {
                // Only the first request's start is overridden with the last-sync ticks. After a
                // split the later requests keep the boundaries computed from the sorted
                // timestamps.
                woSyncDownReqs[0].StartUTCInclusive = settings.LastSyncUTC.Value.Ticks;
                exerciseSyncDownReqs[0].StartUTCInclusive = settings.LastSyncUTC.Value.Ticks;
            }

            LogUtil.LogEvent("SyncDownWOBegin", new Dictionary<string, string> { { "Count", woSyncDownReqs.Length.ToString() } }, true);
            progressUpdate?.Invoke(AppResources.SyncingWorkouts, 0.125);
            // All workout requests are sent in one call and the returned responses are processed
            // one by one below.
            var woResponses = await awsService.SyncDownWorkouts(woSyncDownReqs);

            progressUpdate?.Invoke(AppResources.Applying, 0.18625);

            // The shadow store is changed only after the server has replied. Shadows with no local
            // counterpart (the SetThree leftovers) are deleted here.
            await shadowRepo.DeleteWorkouts(shadowWorkoutsDict.Values);
            // Builds shadows from the combined request rather than the split copies, so every
            // local-only item gets a shadow however many requests were sent.
            await shadowRepo.InsertWorkouts(woSyncDownReq.WorkoutSetOne.Select(i => new ShadowWorkout(i)));
            // Must finish before exercise responses are processed, because new workouts inserted
            // here add their local ids to workoutGlobalLocalIdMap, which the exercise inserts look
            // up.
            var woSyncUpPreps = await ProcessWorkoutSyncDownResponse(workoutRepo, workoutHistoryRepo, exerciseHistoryRepo, shadowRepo, woResponses, workoutGlobalLocalIdMap);

            progressUpdate?.Invoke(AppResources.SyncingExercises, 0.25);

            LogUtil.LogEvent("SyncDownExBegin", new Dictionary<string, string> { { "Count", exerciseSyncDownReqs.Length.ToString() } }, true);
            var exResponses = await awsService.SyncDownExercises(exerciseSyncDownReqs);

            progressUpdate?.Invoke(AppResources.Applying, 0.3125);

            // The shadow-only exercise leftovers are deleted and local-only exercises get new
            // shadows, mirroring the workout steps above.
            await shadowRepo.DeleteExercises(shadowExercisesDict.Values);
            await shadowRepo.InsertExercises(exSyncDownReq.ExerciseSetOne.Select(i => new ShadowExercise(i)));
            // Receives both maps, reading workout ids to attach new exercises and adding exercise
            // ids for the ones it inserts.
            var exSyncUpPreps = await ProcessExerciseSyncDownResponse(exerciseRepo, shadowRepo, exResponses, workoutGlobalLocalIdMap, exerciseGlobalLocalIdMap);

            // Runs after both processors so that all upload ids are known. It also sets Exercises
            // to null on the workouts in workoutAndExercises when any workout upload preparation
            // exists.
            var syncUpTuple = ConstructWorkoutExerciseSyncUpRequest(woSyncUpPreps, exSyncUpPreps, workoutAndExercises);

            progressUpdate?.Invoke(AppResources.SyncingWorkouts, 0.375);

            LogUtil.LogEvent("SyncUpWOBegin", new Dictionary<string, string> { { "Count", syncUpTuple.Item1.Count.ToString() } }, true);
            // Item1 holds the workout upload requests and Item2 the exercise upload requests, one
            // request per preparation that had anything to upload.
            await awsService.SyncUpWorkouts(syncUpTuple.Item1);

            progressUpdate?.Invoke(AppResources.SyncingWorkouts, 0.4375);

            LogUtil.LogEvent("SyncUpExBegin", new Dictionary<string, string> { { "Count", syncUpTuple.Item2.Count.ToString() } }, true);
            await awsService.SyncUpExercises(syncUpTuple.Item2);
        }

        /// <summary>
        /// Splits one sync-down request into several by last-modified time (L). The distinct L
        /// values are sorted and a boundary is placed at every 100th one, and each item then lands
        /// in the request whose half-open range contains its L. Example: 250 distinct values give 3
        /// requests covering [start, lm[100]), [lm[100], lm[200]) and [lm[200], end), where lm is
        /// the sorted list. The input request is not modified; its items are added by reference to
        /// the new requests.
        /// </summary>
        private static ServerModels.WorkoutSyncDownRequest[] ConstructWorkoutSyncDownRequest(ServerModels.WorkoutSyncDownRequest woSyncDownReq)
        {
            // Fast path: with at most 100 items in all three sets combined, the original request
            // is returned as the single element.
            if (woSyncDownReq.WorkoutSetOne.Count + woSyncDownReq.WorkoutSetThree.Count + woSyncDownReq.WorkoutSetOneThree.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { woSyncDownReq };
            }

            // Union drops repeated values, so this list holds distinct timestamps across all three
            // sets and may be shorter than the item count.
            var lastModifieds = woSyncDownReq.WorkoutSetOne.Select(w => w.L).Union(woSyncDownReq.WorkoutSetThree.Select(w => w.L)).Union(woSyncDownReq.WorkoutSetOneThree.Select(w => w.L))
                                                        .ToList();

            // Example: 150 items sharing only 80 distinct timestamps are still sent as one request
            // of 150 items, since items with equal L cannot be separated by these time boundaries.
            if (lastModifieds.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { woSyncDownReq };
            }

            // Sorting ascending is what makes lastModifieds[k * 100] the boundary after the first
            // k * 100 distinct values.
            lastModifieds.Sort();

            // Ceiling of count / 100: 101 distinct values give (100 / 100) + 1 = 2 requests, 200
            // give 199 / 100 + 1 = 2, and 250 give 3.
            var result = new WorkoutSyncDownRequest[((lastModifieds.Count - 1) / MAX_REQ_ITEM_SIZE) + 1];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = new WorkoutSyncDownRequest();
            }

            for (var i = 0; i < result.Length; ++i)
            {
                // The last request gets no end and the first gets no start here. The caller sets
                // the first start when a last-sync time exists.
                if (i < result.Length - 1)
                {
                    // Request i ends at the (i + 1) * 100-th smallest distinct value and request i
                    // + 1 starts at that same value, so the ranges touch without overlapping. With
                    // 101 values, request 0 ends at lm[100] and request 1 holds only the largest
                    // timestamp.
                    result[i].EndUTCExclusive = lastModifieds[(i + 1) * MAX_REQ_ITEM_SIZE];
                    result[i + 1].StartUTCInclusive = result[i].EndUTCExclusive;
                }
            }

            // Placement checks the first range, then the last, then scans the middle ones. An L
            // equal to a boundary goes to the later request because the end is exclusive.
            foreach (var w in woSyncDownReq.WorkoutSetOne)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutSetOne.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutSetOne.Add(w);
                }
                else
                {
                    // For a two-way split this loop does not run, yet every item still matches one
                    // of the two checks above, since request 1 starts exactly where request 0
                    // ends.
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutSetOne.Add(w);
                            break;
                        }
                    }
                }
            }

            // The same placement rule is applied to SetOneThree and then SetThree, so an item's
            // request depends only on its L and not on which set it came from.
            foreach (var w in woSyncDownReq.WorkoutSetOneThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutSetOneThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutSetOneThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutSetOneThree.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in woSyncDownReq.WorkoutSetThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutSetThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutSetThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutSetThree.Add(w);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same split as the workout version, applied to the three exercise sets. The limits,
        /// boundaries and placement rules are identical, so a change to one should be mirrored in
        /// the other three split methods.
        /// </summary>
        private static ServerModels.ExerciseSyncDownRequest[] ConstructExerciseSyncDownRequest(ServerModels.ExerciseSyncDownRequest exSyncDownReq)
        {
            if (exSyncDownReq.ExerciseSetOne.Count + exSyncDownReq.ExerciseSetThree.Count + exSyncDownReq.ExerciseSetOneThree.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { exSyncDownReq };
            }

            // Distinct timestamps across all three exercise sets, for example 120 exercises with
            // 90 distinct values still fit one request.
            var lastModifieds = exSyncDownReq.ExerciseSetOne.Select(w => w.L).Union(exSyncDownReq.ExerciseSetThree.Select(w => w.L)).Union(exSyncDownReq.ExerciseSetOneThree.Select(w => w.L))
                                                        .ToList();

            if (lastModifieds.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { exSyncDownReq };
            }

            lastModifieds.Sort();

            var result = new ExerciseSyncDownRequest[((lastModifieds.Count - 1) / MAX_REQ_ITEM_SIZE) + 1];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = new ExerciseSyncDownRequest();
            }

            for (var i = 0; i < result.Length; ++i)
            {
                if (i < result.Length - 1)
                {
                    // Request i ends where request i + 1 starts, giving half-open ranges over the
                    // sorted distinct timestamps.
                    result[i].EndUTCExclusive = lastModifieds[(i + 1) * MAX_REQ_ITEM_SIZE];
                    result[i + 1].StartUTCInclusive = result[i].EndUTCExclusive;
                }
            }

            // Each exercise is placed by its L using the same first, last and middle scan as the
            // workout split.
            foreach (var w in exSyncDownReq.ExerciseSetOne)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseSetOne.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseSetOne.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseSetOne.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in exSyncDownReq.ExerciseSetOneThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseSetOneThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseSetOneThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseSetOneThree.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in exSyncDownReq.ExerciseSetThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseSetThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseSetThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseSetThree.Add(w);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the history half of a sync with the same classify, sync down, apply and upload
        /// pipeline as the workout half, treating rounds as exercise histories. It is the only
        /// method here that advances LastSyncUTC, and it does so last, after both uploads have been
        /// awaited. Progress is reported from 0.5 to 1.
        /// </summary>
        public static async Task SyncWorkoutAndExerciseHistories(ISettingsRepository settingsRepo,
                                                           IWorkoutHistoryRepository workoutHistoryRepo,
                                                           IExerciseHistoryRepository exerciseHistoryRepo,
                                                           IShadowRepository shadowRepo,
                                                           IAWSService awsService,
                                                           Action<string, double> progressUpdate = null)
        {
            progressUpdate?.Invoke(AppResources.Preparing, 0.5);

            var settings = await settingsRepo.GetAsync();
            var woHistorySyncDownReq = new WorkoutHistorySyncDownRequest();
            var exHistorySyncDownReq = new ExerciseHistorySyncDownRequest();
            var workoutHistoryGlobalLocalIdMap = new Dictionary<string, int>();
            var exerciseHistoryGlobalLocalIdMap = new Dictionary<string, int>();

            List<WorkoutHistory> workoutAndExerciseHistories;
            IEnumerable<ShadowWorkoutHistory> shadowWorkoutHistories;
            IEnumerable<ShadowExerciseHistory> shadowExerciseHistories;
            // In the incremental branch, history records and shadows modified since the stored
            // time are used. Otherwise all of them are.
            if (settings.LastSyncUTC.HasValue)
            {
                // a new round from the server may belong to a workout history not modified here
                foreach (var wh in await workoutHistoryRepo.GetWorkoutHistoriesWithoutChildrenOrderByStartTimeDesc())
                {
                    // Preloads every local workout history by HistoryId so a round arriving from
                    // the server can find its parent even when that parent was not modified
                    // locally.
                    workoutHistoryGlobalLocalIdMap[wh.GlobalId] = wh.HistoryId;
                }
                // These histories carry their Rounds, which are classified below and later picked
                // from to build the round uploads.
                workoutAndExerciseHistories = await workoutHistoryRepo.GetWorkoutHistoriesWithChildrenByMinLastModified(settings.LastSyncUTC.Value.Ticks);
                shadowWorkoutHistories = await shadowRepo.GetWorkoutHistoriesByMinLastModified(settings.LastSyncUTC.Value.Ticks);
                shadowExerciseHistories = await shadowRepo.GetExerciseHistoriesByMinLastModified(settings.LastSyncUTC.Value.Ticks);
            }
            else
            {
                workoutAndExerciseHistories = await workoutHistoryRepo.GetWorkoutHistoriesWithChildren();
                shadowWorkoutHistories = await shadowRepo.GetWorkoutHistories();
                shadowExerciseHistories = await shadowRepo.GetExerciseHistories();
            }
            // Blank global ids are skipped and duplicates keep the last shadow, as in the workout
            // half.
            var shadowWorkoutHistoriesDict = new Dictionary<string, ShadowWorkoutHistory>();
            foreach (var swh in shadowWorkoutHistories)
            {
                if (!string.IsNullOrWhiteSpace(swh.GlobalId))
                {
                    shadowWorkoutHistoriesDict[swh.GlobalId] = swh;
                }
            }
            var shadowExerciseHistoriesDict = new Dictionary<string, ShadowExerciseHistory>();
            foreach (var e in shadowExerciseHistories)
            {
                if (!string.IsNullOrWhiteSpace(e.GlobalId))
                {
                    shadowExerciseHistoriesDict[e.GlobalId] = e;
                }
            }
            // A history with a matching shadow goes to SetOneThree and one without goes to SetOne.
            // Matched shadows are removed so that only shadow-only entries remain for SetThree.
            foreach (var wo in workoutAndExerciseHistories)
            {
                workoutHistoryGlobalLocalIdMap[wo.GlobalId] = wo.HistoryId;
                var w = wo.ToTransportObject();

                if (shadowWorkoutHistoriesDict.ContainsKey(w.G))
                {
                    woHistorySyncDownReq.WorkoutHistorySetOneThree.Add(w);
                    shadowWorkoutHistoriesDict.Remove(w.G);
                }
                else
                {
                    woHistorySyncDownReq.WorkoutHistorySetOne.Add(w);
                }

                // Rounds may be null, in which case the history adds no exercise-history items.
                if (wo.Rounds != null)
                {
                    foreach (var ex in wo.Rounds)
                    {
                        exerciseHistoryGlobalLocalIdMap[ex.GlobalId] = ex.RoundHistoryId;
                        var e = ex.ToTransportObject();
                        if (shadowExerciseHistoriesDict.ContainsKey(e.G))
                        {
                            exHistorySyncDownReq.ExerciseHistorySetOneThree.Add(e);
                            shadowExerciseHistoriesDict.Remove(e.G);
                        }
                        else
                        {
                            exHistorySyncDownReq.ExerciseHistorySetOne.Add(e);
                        }
                    }
                }
            }
            // Example: local histories H1 and H2 with shadows H2 and H3 give SetOne = [H1],
            // SetOneThree = [H2] and SetThree = [H3].
            woHistorySyncDownReq.WorkoutHistorySetThree.AddRange(shadowWorkoutHistoriesDict.Values.Select(s => s.ToTransportObject()));
            exHistorySyncDownReq.ExerciseHistorySetThree.AddRange(shadowExerciseHistoriesDict.Values.Select(s => s.ToTransportObject()));

            progressUpdate?.Invoke(AppResources.Preparing, 0.56125);

            // May return the original request unchanged, in which case element 0 below is that
            // same object.
            var woSyncDownReqs = ConstructWorkoutHistorySyncDownRequest(woHistorySyncDownReq);
            var exerciseSyncDownReqs = ConstructExerciseHistorySyncDownRequest(exHistorySyncDownReq);
            if (settings.LastSyncUTC.HasValue)
            {
                // The first request of each kind starts at the last-sync ticks, matching the
                // filter used when loading local changes.
                woSyncDownReqs[0].StartUTCInclusive = settings.LastSyncUTC.Value.Ticks;
                exerciseSyncDownReqs[0].StartUTCInclusive = settings.LastSyncUTC.Value.Ticks;
            }

            LogUtil.LogEvent("SyncDownWoHistoryBegin", new Dictionary<string, string> { { "Count", woSyncDownReqs.Length.ToString() } }, true);
            progressUpdate?.Invoke(AppResources.SyncingWorkoutHistories, 0.625);
            var woLogResponses = await awsService.SyncDownWorkoutHistories(woSyncDownReqs);

            progressUpdate?.Invoke(AppResources.Applying, 0.68625);

            // Shadow-only history entries are removed and local-only histories get shadows, but
            // only after the server has replied.
            await shadowRepo.DeleteWorkoutHistories(shadowWorkoutHistoriesDict.Values);
            await shadowRepo.InsertWorkoutHistories(woHistorySyncDownReq.WorkoutHistorySetOne.Select(i => new ShadowWorkoutHistory(i)));
            // Adds local HistoryIds for newly inserted histories, which the round inserts below
            // depend on, so this must precede processing of the round responses.
            var woLogSyncUpPreps = await ProcessWorkoutHistorySyncDownResponse(workoutHistoryRepo, shadowRepo, woLogResponses, workoutHistoryGlobalLocalIdMap);

            progressUpdate?.Invoke(AppResources.SyncingExerciseHistories, 0.75);

            LogUtil.LogEvent("SyncDownExHistoryBegin", new Dictionary<string, string> { { "Count", exerciseSyncDownReqs.Length.ToString() } }, true);
            var exLogResponses = await awsService.SyncDownExerciseHistories(exerciseSyncDownReqs);

            progressUpdate?.Invoke(AppResources.Applying, 0.8125);

            // Shadow-only round entries are removed and local-only rounds get shadows, after the
            // round responses are received.
            await shadowRepo.DeleteExerciseHistories(shadowExerciseHistoriesDict.Values);
            await shadowRepo.InsertExerciseHistories(exHistorySyncDownReq.ExerciseHistorySetOne.Select(i => new ShadowExerciseHistory(i)));
            // Reads the workout-history map to attach incoming rounds and records the local ids of
            // inserted rounds in the second map.
            var exLogSyncUpPreps = await ProcessExerciseHistorySyncDownResponse(exerciseHistoryRepo, shadowRepo, exLogResponses, workoutHistoryGlobalLocalIdMap, exerciseHistoryGlobalLocalIdMap);

            // Built from the loaded histories. When any history upload preparation exists, it also
            // sets Rounds to null on each of them.
            var syncUpTuple = ConstructHistorySyncUpRequest(woLogSyncUpPreps, exLogSyncUpPreps, workoutAndExerciseHistories);

            progressUpdate?.Invoke(AppResources.SyncingWorkouts, 0.875);

            LogUtil.LogEvent("SyncUpWoHistoryBegin", new Dictionary<string, string> { { "Count", syncUpTuple.Item1.Count.ToString() } }, true);
            await awsService.SyncUpWorkoutHistories(syncUpTuple.Item1);

            progressUpdate?.Invoke(AppResources.SyncingWorkouts, 0.9375);

            LogUtil.LogEvent("SyncUpExHistoryBegin", new Dictionary<string, string> { { "Count", syncUpTuple.Item2.Count.ToString() } }, true);
            await awsService.SyncUpExerciseHistories(syncUpTuple.Item2);

            // The float 1f widens to the double the callback expects and marks the end of both
            // halves.
            progressUpdate?.Invoke(AppResources.Applying, 1f);

            // The time is taken after all uploads. On the next run the min-last-modified filters
            // and the first request start compare against its Ticks.
            settings.LastSyncUTC = DateTime.UtcNow;
            // LastSyncUTC is persisted through CommitUserAccountAsync so that the next run takes
            // the incremental branch.
            await settings.CommitUserAccountAsync();
        }

        /// <summary>
        /// Splits a workout-history request by last-modified time exactly as the workout split
        /// does, over the three history sets.
        /// </summary>
        private static ServerModels.WorkoutHistorySyncDownRequest[] ConstructWorkoutHistorySyncDownRequest(ServerModels.WorkoutHistorySyncDownRequest woHistorySyncDownReq)
        {
            if (woHistorySyncDownReq.WorkoutHistorySetOne.Count + woHistorySyncDownReq.WorkoutHistorySetThree.Count + woHistorySyncDownReq.WorkoutHistorySetOneThree.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { woHistorySyncDownReq };
            }

            // Distinct L values across the three history sets decide whether a split is needed and
            // where its boundaries fall.
            var lastModifieds = woHistorySyncDownReq.WorkoutHistorySetOne.Select(w => w.L).Union(woHistorySyncDownReq.WorkoutHistorySetThree.Select(w => w.L)).Union(woHistorySyncDownReq.WorkoutHistorySetOneThree.Select(w => w.L))
                                                    .ToList();

            if (lastModifieds.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { woHistorySyncDownReq };
            }

            lastModifieds.Sort();

            var result = new WorkoutHistorySyncDownRequest[((lastModifieds.Count - 1) / MAX_REQ_ITEM_SIZE) + 1];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = new WorkoutHistorySyncDownRequest();
            }

            for (var i = 0; i < result.Length; ++i)
            {
                if (i < result.Length - 1)
                {
                    // Half-open ranges: with 230 distinct values, 3 requests split at lm[100] and
                    // lm[200].
                    result[i].EndUTCExclusive = lastModifieds[(i + 1) * MAX_REQ_ITEM_SIZE];
                    result[i + 1].StartUTCInclusive = result[i].EndUTCExclusive;
                }
            }

            // Histories are placed by L with the same first, last and middle scan, so all three
            // sets share one set of boundaries.
            foreach (var w in woHistorySyncDownReq.WorkoutHistorySetOne)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutHistorySetOne.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutHistorySetOne.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutHistorySetOne.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in woHistorySyncDownReq.WorkoutHistorySetOneThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutHistorySetOneThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutHistorySetOneThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutHistorySetOneThree.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in woHistorySyncDownReq.WorkoutHistorySetThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].WorkoutHistorySetThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].WorkoutHistorySetThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].WorkoutHistorySetThree.Add(w);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits an exercise-history request by last-modified time exactly as the other three
        /// split methods do.
        /// </summary>
        private static ServerModels.ExerciseHistorySyncDownRequest[] ConstructExerciseHistorySyncDownRequest(ServerModels.ExerciseHistorySyncDownRequest exHistorySyncDownReq)
        {
            if (exHistorySyncDownReq.ExerciseHistorySetOne.Count + exHistorySyncDownReq.ExerciseHistorySetThree.Count + exHistorySyncDownReq.ExerciseHistorySetOneThree.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { exHistorySyncDownReq };
            }

            // Distinct timestamps across the three round sets, so repeated timestamps do not count
            // twice toward the limit.
            var lastModifieds = exHistorySyncDownReq.ExerciseHistorySetOne.Select(w => w.L).Union(exHistorySyncDownReq.ExerciseHistorySetThree.Select(w => w.L)).Union(exHistorySyncDownReq.ExerciseHistorySetOneThree.Select(w => w.L))
                                                        .ToList();

            if (lastModifieds.Count <= MAX_REQ_ITEM_SIZE)
            {
                return new[] { exHistorySyncDownReq };
            }

            lastModifieds.Sort();

            var result = new ExerciseHistorySyncDownRequest[((lastModifieds.Count - 1) / MAX_REQ_ITEM_SIZE) + 1];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = new ExerciseHistorySyncDownRequest();
            }

            for (var i = 0; i < result.Length; ++i)
            {
                if (i < result.Length - 1)
                {
                    // Boundary at every 100th sorted distinct value, shared as the end of one
                    // request and the start of the next.
                    result[i].EndUTCExclusive = lastModifieds[(i + 1) * MAX_REQ_ITEM_SIZE];
                    result[i + 1].StartUTCInclusive = result[i].EndUTCExclusive;
                }
            }

            // Rounds equal to a boundary go to the later request because each end is exclusive.
            foreach (var w in exHistorySyncDownReq.ExerciseHistorySetOne)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseHistorySetOne.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseHistorySetOne.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseHistorySetOne.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in exHistorySyncDownReq.ExerciseHistorySetOneThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseHistorySetOneThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseHistorySetOneThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseHistorySetOneThree.Add(w);
                            break;
                        }
                    }
                }
            }

            foreach (var w in exHistorySyncDownReq.ExerciseHistorySetThree)
            {
                if (w.L < result[0].EndUTCExclusive)
                {
                    result[0].ExerciseHistorySetThree.Add(w);
                }
                else if (w.L >= result[result.Length - 1].StartUTCInclusive)
                {
                    result[result.Length - 1].ExerciseHistorySetThree.Add(w);
                }
                else
                {
                    for (var i = 1; i < result.Length - 1; ++i)
                    {
                        if (w.L < result[i].EndUTCExclusive)
                        {
                            result[i].ExerciseHistorySetThree.Add(w);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies each workout sync-down response and returns one preparation per response that
        /// asks the client for data. Lists ending in Client, along with WorkoutA, only have their
        /// global ids recorded for upload. Lists ending in Server overwrite local workouts after
        /// closing any session in progress, WorkoutC inserts new workouts, and WorkoutD deletes
        /// them. The shadow store is updated in step with each local change.
        /// </summary>
        private static async Task<List<WorkoutSyncUpRequestPreparation>> ProcessWorkoutSyncDownResponse(IWorkoutRepository workoutRepo,
                                                                                                        IWorkoutHistoryRepository workoutHistoryRepo,
                                                                                                        IExerciseHistoryRepository exerciseHistoryRepo,
                                                                                                        IShadowRepository shadowRepo,
                                                                                                        IEnumerable<WorkoutSyncDownResponse> responses,
                                                                                                        Dictionary<string, int> workoutGlobalLocalIdMap)
        {
            var allResults = new List<WorkoutSyncUpRequestPreparation>();
            foreach (var response in responses)
            {
                var result = new WorkoutSyncUpRequestPreparation();

                // Only global ids are kept. The local objects to upload are found later by
                // matching these ids against the workouts loaded at the start.
                if (response.WorkoutA?.Count > 0)
                {
                    response.WorkoutA.ForEach(s => result.WorkoutA.Add(s.G));
                }
                // An in-progress session on the local copy is completed into history before the
                // server version overwrites the workout, then the shadow is refreshed from the
                // incoming object.
                if (response.WorkoutBServer?.Count > 0)
                {
                    await CompleteWorkoutAndExerciseHistories(workoutRepo, workoutHistoryRepo, exerciseHistoryRepo, response.WorkoutBServer);
                    await workoutRepo.UpdateByGlobalId(response.WorkoutBServer);
                    await shadowRepo.UpdateWorkouts(response.WorkoutBServer.Select(i => new ShadowWorkout(i.ToTransportObject())));
                }
                if (response.WorkoutBClient?.Count > 0)
                {
                    response.WorkoutBClient.ForEach(s => result.WorkoutBClient.Add(s.G));
                }
                // New workouts from the server are inserted idle: timers, progress and
                // current-position fields are zeroed or cleared, and exercises are dropped because
                // they arrive through the exercise sync.
                if (response.WorkoutC?.Count > 0)
                {
                    foreach (var i in response.WorkoutC)
                    {
                        i.Hour = 0;
                        i.Min1 = 0;
                        i.Min2 = 0;
                        i.Sec1 = 0;
                        i.Sec2 = 0;
                        i.Tenth = 0;
                        i.TotalProgressSec = 0;
                        i.THour = 0;
                        i.TMin1 = 0;
                        i.TMin2 = 0;
                        i.TSec1 = 0;
                        i.TSec2 = 0;
                        i.TotalSec = 0;
                        i.CurrentExerciseIndex = null;
                        i.CurrentWorkoutSet = 0;
                        i.TotalProgressSec = 0;
                        i.Exercises?.Clear();
                        i.Exercises = null;
                        i.CurrentWorkoutHistoryId = null;
                        i.CurrentExerciseHistoryId = null;

                        // The map takes whatever GroupId the object carries after the insert, and
                        // ProcessExerciseSyncDownResponse uses it to attach the new workout's
                        // exercises.
                        await workoutRepo.InsertGroup(i);
                        workoutGlobalLocalIdMap[i.GlobalId] = i.GroupId;
                    }
                    // Shadows for new workouts are written after all local inserts for this
                    // response.
                    await shadowRepo.InsertWorkouts(response.WorkoutC.Select(i => new ShadowWorkout(i.ToTransportObject())));
                }
                // Handled the same way as the other server-side updates: any ongoing session is
                // completed, then the local record and its shadow are overwritten.
                if (response.WorkoutEServer?.Count > 0)
                {
                    await CompleteWorkoutAndExerciseHistories(workoutRepo, workoutHistoryRepo, exerciseHistoryRepo, response.WorkoutEServer);
                    await workoutRepo.UpdateByGlobalId(response.WorkoutEServer);
                    await shadowRepo.UpdateWorkouts(response.WorkoutEServer.Select(i => new ShadowWorkout(i.ToTransportObject())));
                }
                if (response.WorkoutEClient?.Count > 0)
                {
                    response.WorkoutEClient.ForEach(s => result.WorkoutEClient.Add(s.G));
                }
                // Deletes both the local workout and its shadow by global id.
                if (response.WorkoutD?.Count > 0)
                {
                    await workoutRepo.DeleteByGlobalId(response.WorkoutD.Select(i => i.G));
                    await shadowRepo.DeleteWorkouts(response.WorkoutD.Select(i => new ShadowWorkout(i)));
                }

                // Preparations with nothing to upload are dropped, so the result can be shorter
                // than the response list or empty.
                if (result.WorkoutA.Count > 0 || result.WorkoutBClient.Count > 0 || result.WorkoutEClient.Count > 0)
                {
                    allResults.Add(result);
                }
            }
            return allResults;
        }

        /// <summary>
        /// Applies exercise sync-down responses following the same category rules as the workout
        /// version. New exercises are inserted only when their parent workout has a local id in
        /// workoutGlobalLocalIdMap.
        /// </summary>
        private static async Task<List<ExerciseSyncUpRequestPreparation>> ProcessExerciseSyncDownResponse(IExerciseRepository exerciseRepo,
                                                                                                          IShadowRepository shadowRepo,
                                                                                                          IEnumerable<ExerciseSyncDownResponse> responses,
                                                                                                          Dictionary<string, int> workoutGlobalLocalIdMap, Dictionary<string, int> exerciseGlobalLocalIdMap)
        {
            var allResults = new List<ExerciseSyncUpRequestPreparation>();
            foreach (var response in responses)
            {
                var result = new ExerciseSyncUpRequestPreparation();

                if (response.ExerciseA?.Count > 0)
                {
                    response.ExerciseA.ForEach(s => result.ExerciseA.Add(s.G));
                }
                // Server versions overwrite local exercises by global id and refresh their
                // shadows, with no session handling, unlike the workout path.
                if (response.ExerciseBServer?.Count > 0)
                {
                    await exerciseRepo.UpdateByGlobalId(response.ExerciseBServer);
                    await shadowRepo.UpdateExercises(response.ExerciseBServer.Select(i => new ShadowExercise(i.ToTransportObject())));
                }
                if (response.ExerciseBClient?.Count > 0)
                {
                    response.ExerciseBClient.ForEach(s => result.ExerciseBClient.Add(s.G));
                }
                if (response.ExerciseC?.Count > 0)
                {
                    foreach (var i in response.ExerciseC)
                    {
                        // The map holds every local workout in an incremental sync (preloaded),
                        // the loaded ones in a full sync, and those inserted from workout
                        // responses. An exercise whose parent is absent is skipped.
                        if (workoutGlobalLocalIdMap.TryGetValue(i.WorkoutGlobalId, out var localId))
                        {
                            // because workout is not started
                            i.IsCurrentlyRest = false;
                            // The local parent id is set before the insert, and the map then
                            // records the ExerciseId the object carries after it.
                            i._GroupId = localId;
                            await exerciseRepo.InsertExercise(i);

                            exerciseGlobalLocalIdMap[i.GlobalId] = i.ExerciseId;
                        }
                    }
                    // The same parent filter is applied here so that only exercises actually
                    // inserted get shadows.
                    await shadowRepo.InsertExercises(response.ExerciseC.Where(i => workoutGlobalLocalIdMap.ContainsKey(i.WorkoutGlobalId)).Select(i => new ShadowExercise(i.ToTransportObject())));
                }
                if (response.ExerciseEServer?.Count > 0)
                {
                    await exerciseRepo.UpdateByGlobalId(response.ExerciseEServer);
                    await shadowRepo.UpdateExercises(response.ExerciseEServer.Select(i => new ShadowExercise(i.ToTransportObject())));
                }
                if (response.ExerciseEClient?.Count > 0)
                {
                    response.ExerciseEClient.ForEach(s => result.ExerciseEClient.Add(s.G));
                }
                // Deletes local exercises and their shadows by global id.
                if (response.ExerciseD?.Count > 0)
                {
                    await exerciseRepo.DeleteByGlobalId(response.ExerciseD.Select(i => i.G));
                    await shadowRepo.DeleteExercises(response.ExerciseD.Select(i => new ShadowExercise(i)));
                }

                // Only responses that ask for uploads produce a preparation.
                if (result.ExerciseA.Count > 0 || result.ExerciseBClient.Count > 0 || result.ExerciseEClient.Count > 0)
                {
                    allResults.Add(result);
                }
            }
            return allResults;
        }

        /// <summary>
        /// Applies workout-history sync-down responses with the same category rules as the workout
        /// version, without any session completion step.
        /// </summary>
        private static async Task<List<WorkoutHistorySyncUpRequestPreparation>> ProcessWorkoutHistorySyncDownResponse(IWorkoutHistoryRepository workoutHistoryRepo,
                                                                                                                      IShadowRepository shadowRepo,
                                                                                                                      IEnumerable<WorkoutHistorySyncDownResponse> responses,
                                                                                                                      Dictionary<string, int> workoutHistoryGlobalLocalIdMap)
        {
            var allResults = new List<WorkoutHistorySyncUpRequestPreparation>();
            foreach (var response in responses)
            {
                var result = new WorkoutHistorySyncUpRequestPreparation();

                if (response.WorkoutHistoryA?.Count > 0)
                {
                    response.WorkoutHistoryA.ForEach(s => result.WorkoutHistoryA.Add(s.G));
                }
                // Server versions overwrite local histories by global id, then refresh their
                // shadows.
                if (response.WorkoutHistoryBServer?.Count > 0)
                {
                    await workoutHistoryRepo.UpdateByGlobalId(response.WorkoutHistoryBServer);
                    await shadowRepo.UpdateWorkoutHistories(response.WorkoutHistoryBServer.Select(i => new ShadowWorkoutHistory(i.ToTransportObject())));
                }
                if (response.WorkoutHistoryBClient?.Count > 0)
                {
                    response.WorkoutHistoryBClient.ForEach(s => result.WorkoutHistoryBClient.Add(s.G));
                }
                // New histories are inserted without rounds (those come through the round sync)
                // and as not ongoing. Their HistoryIds go into the map so the rounds can attach.
                if (response.WorkoutHistoryC?.Count > 0)
                {
                    foreach (var i in response.WorkoutHistoryC)
                    {
                        i.Rounds = null;
                        i.IsOngoing = false;

                        await workoutHistoryRepo.InsertWorkoutHistory(i);
                        workoutHistoryGlobalLocalIdMap[i.GlobalId] = i.HistoryId;
                    }
                    await shadowRepo.InsertWorkoutHistories(response.WorkoutHistoryC.Select(i => new ShadowWorkoutHistory(i.ToTransportObject())));
                }
                if (response.WorkoutHistoryEServer?.Count > 0)
                {
                    await workoutHistoryRepo.UpdateByGlobalId(response.WorkoutHistoryEServer);
                    await shadowRepo.UpdateWorkoutHistories(response.WorkoutHistoryEServer.Select(i => new ShadowWorkoutHistory(i.ToTransportObject())));
                }
                if (response.WorkoutHistoryEClient?.Count > 0)
                {
                    response.WorkoutHistoryEClient.ForEach(s => result.WorkoutHistoryEClient.Add(s.G));
                }
                // Deletes local histories and their shadows by global id.
                if (response.WorkoutHistoryD?.Count > 0)
                {
                    await workoutHistoryRepo.DeleteByGlobalId(response.WorkoutHistoryD.Select(i => i.G));
                    await shadowRepo.DeleteWorkoutHistories(response.WorkoutHistoryD.Select(i => new ShadowWorkoutHistory(i)));
                }

                // Responses with nothing to upload are dropped.
                if (result.WorkoutHistoryA.Count > 0 || result.WorkoutHistoryBClient.Count > 0 || result.WorkoutHistoryEClient.Count > 0)
                {
                    allResults.Add(result);
                }
            }
            return allResults;
        }

        /// <summary>
        /// Applies round sync-down responses, inserting new rounds only under a parent history that
        /// has a local id in workoutHistoryGlobalLocalIdMap.
        /// </summary>
        private static async Task<List<ExerciseHistorySyncUpRequestPreparation>> ProcessExerciseHistorySyncDownResponse(IExerciseHistoryRepository exerciseHistoryRepo,
                                                                                                                        IShadowRepository shadowRepo,
                                                                                                                        IEnumerable<ExerciseHistorySyncDownResponse> responses,
                                                                                                                        Dictionary<string, int> workoutHistoryGlobalLocalIdMap, Dictionary<string, int> exerciseHistoryGlobalLocalIdMap)
        {
            var allResults = new List<ExerciseHistorySyncUpRequestPreparation>();
            foreach (var response in responses)
            {
                var result = new ExerciseHistorySyncUpRequestPreparation();

                if (response.ExerciseHistoryA?.Count > 0)
                {
                    response.ExerciseHistoryA.ForEach(s => result.ExerciseHistoryA.Add(s.G));
                }
                if (response.ExerciseHistoryBServer?.Count > 0)
                {
                    await exerciseHistoryRepo.UpdateByGlobalId(response.ExerciseHistoryBServer);
                    await shadowRepo.UpdateExerciseHistories(response.ExerciseHistoryBServer.Select(i => new ShadowExerciseHistory(i.ToTransportObject())));
                }
                if (response.ExerciseHistoryBClient?.Count > 0)
                {
                    response.ExerciseHistoryBClient.ForEach(s => result.ExerciseHistoryBClient.Add(s.G));
                }
                if (response.ExerciseHistoryC?.Count > 0)
                {
                    foreach (var i in response.ExerciseHistoryC)
                    {
                        // Rounds whose parent history has no local id are skipped, both here and
                        // in the shadow insert below.
                        if (workoutHistoryGlobalLocalIdMap.TryGetValue(i.WorkoutHistoryGlobalId, out var localId))
                        {
                            // The parent's local id is set before the insert, and the map then
                            // records the RoundHistoryId the object carries.
                            i._HistoryId = localId;
                            await exerciseHistoryRepo.InsertExerciseHistory(i, true);

                            exerciseHistoryGlobalLocalIdMap[i.GlobalId] = i.RoundHistoryId;
                        }
                    }
                    // The same parent filter keeps shadows limited to the rounds that were
                    // inserted.
                    await shadowRepo.InsertExerciseHistories(response.ExerciseHistoryC.Where(i => workoutHistoryGlobalLocalIdMap.ContainsKey(i.WorkoutHistoryGlobalId)).Select(i => new ShadowExerciseHistory(i.ToTransportObject())));
                }
                if (response.ExerciseHistoryEServer?.Count > 0)
                {
                    await exerciseHistoryRepo.UpdateByGlobalId(response.ExerciseHistoryEServer);
                    await shadowRepo.UpdateExerciseHistories(response.ExerciseHistoryEServer.Select(i => new ShadowExerciseHistory(i.ToTransportObject())));
                }
                if (response.ExerciseHistoryEClient?.Count > 0)
                {
                    response.ExerciseHistoryEClient.ForEach(s => result.ExerciseHistoryEClient.Add(s.G));
                }
                // Deletes local rounds and their shadows by global id.
                if (response.ExerciseHistoryD?.Count > 0)
                {
                    await exerciseHistoryRepo.DeleteByGlobalId(response.ExerciseHistoryD.Select(i => i.G));
                    await shadowRepo.DeleteExerciseHistories(response.ExerciseHistoryD.Select(i => new ShadowExerciseHistory(i)));
                }

                if (result.ExerciseHistoryA.Count > 0 || result.ExerciseHistoryBClient.Count > 0 || result.ExerciseHistoryEClient.Count > 0)
                {
                    allResults.Add(result);
                }
            }
            return allResults;
        }

        /// <summary>
        /// Turns each preparation into one upload request by scanning the loaded workouts and their
        /// exercises for the recorded global ids. Only objects present in workoutAndExercises can
        /// be uploaded, and a request is added even when none of its ids were found.
        /// </summary>
        private static Tuple<List<WorkoutSyncUpRequest>, List<ExerciseSyncUpRequest>> ConstructWorkoutExerciseSyncUpRequest(List<WorkoutSyncUpRequestPreparation> workoutSyncUpPreps,
                                                                                                                            List<ExerciseSyncUpRequestPreparation> exerciseSyncUpPreps,
                                                                                                                            List<Workout> workoutAndExercises)
        {
            var resultWorkoutSyncUpRequests = new List<WorkoutSyncUpRequest>();
            var resultExerciseSyncUpRequests = new List<ExerciseSyncUpRequest>();

            // Exercises are gathered first because the workout loop below sets Exercises to null
            // on these same objects.
            foreach (var prep in exerciseSyncUpPreps)
            {
                var request = new ExerciseSyncUpRequest();
                foreach (var w in workoutAndExercises)
                {
                    if (w.Exercises != null)
                    {
                        foreach (var e in w.Exercises)
                        {
                            // The else-if chain puts each exercise into at most one category, with
                            // ExerciseA checked first.
                            if (prep.ExerciseA.Contains(e.GlobalId))
                            {
                                request.ExerciseA.Add(e);
                            }
                            else if (prep.ExerciseBClient.Contains(e.GlobalId))
                            {
                                request.ExerciseBClient.Add(e);
                            }
                            else if (prep.ExerciseEClient.Contains(e.GlobalId))
                            {
                                request.ExerciseEClient.Add(e);
                            }
                        }
                    }
                }
                resultExerciseSyncUpRequests.Add(request);
            }

            foreach (var prep in workoutSyncUpPreps)
            {
                var request = new WorkoutSyncUpRequest();
                foreach (var w in workoutAndExercises)
                {
                    // Clears the nested exercises so workouts are uploaded without them. This
                    // changes the caller's list, and it happens only when a workout preparation
                    // exists.
                    w.Exercises = null;
                    if (prep.WorkoutA.Contains(w.GlobalId))
                    {
                        request.WorkoutA.Add(w);
                    }
                    else if (prep.WorkoutBClient.Contains(w.GlobalId))
                    {
                        request.WorkoutBClient.Add(w);
                    }
                    else if (prep.WorkoutEClient.Contains(w.GlobalId))
                    {
                        request.WorkoutEClient.Add(w);
                    }
                }
                resultWorkoutSyncUpRequests.Add(request);
            }

            return Tuple.Create(resultWorkoutSyncUpRequests, resultExerciseSyncUpRequests);
        }

        /// <summary>
        /// Builds history upload requests the same way, scanning the loaded histories and their
        /// rounds for the recorded ids.
        /// </summary>
        private static Tuple<List<WorkoutHistorySyncUpRequest>, List<ExerciseHistorySyncUpRequest>> ConstructHistorySyncUpRequest(List<WorkoutHistorySyncUpRequestPreparation> woHistorySyncUpPreps,
                                                                                                                                  List<ExerciseHistorySyncUpRequestPreparation> exHistorySyncUpPreps,
                                                                                                                                  List<WorkoutHistory> workoutAndExerciseHistories)
        {
            var resultWorkoutHistorySyncUpRequests = new List<WorkoutHistorySyncUpRequest>();
            var resultExerciseHistorySyncUpRequests = new List<ExerciseHistorySyncUpRequest>();

            // Rounds are collected before the history loop, which sets Rounds to null on the same
            // objects.
            foreach (var prep in exHistorySyncUpPreps)
            {
                var request = new ExerciseHistorySyncUpRequest();
                foreach (var wh in workoutAndExerciseHistories)
                {
                    if (wh.Rounds != null)
                    {
                        foreach (var eh in wh.Rounds)
                        {
                            // Each round lands in at most one category, with ExerciseHistoryA
                            // checked first.
                            if (prep.ExerciseHistoryA.Contains(eh.GlobalId))
                            {
                                request.ExerciseHistoryA.Add(eh);
                            }
                            else if (prep.ExerciseHistoryBClient.Contains(eh.GlobalId))
                            {
                                request.ExerciseHistoryBClient.Add(eh);
                            }
                            else if (prep.ExerciseHistoryEClient.Contains(eh.GlobalId))
                            {
                                request.ExerciseHistoryEClient.Add(eh);
                            }
                        }
                    }
                }
                resultExerciseHistorySyncUpRequests.Add(request);
            }

            foreach (var prep in woHistorySyncUpPreps)
            {
                var request = new WorkoutHistorySyncUpRequest();
                foreach (var wh in workoutAndExerciseHistories)
                {
                    // Histories are uploaded without nested rounds, and the caller's list loses
                    // them as a side effect.
                    wh.Rounds = null;
                    if (prep.WorkoutHistoryA.Contains(wh.GlobalId))
                    {
                        request.WorkoutHistoryA.Add(wh);
                    }
                    else if (prep.WorkoutHistoryBClient.Contains(wh.GlobalId))
                    {
                        request.WorkoutHistoryBClient.Add(wh);
                    }
                    else if (prep.WorkoutHistoryEClient.Contains(wh.GlobalId))
                    {
                        request.WorkoutHistoryEClient.Add(wh);
                    }
                }
                resultWorkoutHistorySyncUpRequests.Add(request);
            }

            return Tuple.Create(resultWorkoutHistorySyncUpRequests, resultExerciseHistorySyncUpRequests);
        }

        /// <summary>
        /// For each incoming server workout whose local copy has a session in progress, closes the
        /// current round and the workout history, resets the local run state and saves it, so the
        /// server overwrite that follows starts from an idle workout.
        /// </summary>
        private static async Task CompleteWorkoutAndExerciseHistories(IWorkoutRepository workoutRepo, IWorkoutHistoryRepository workoutHistoryRepo, IExerciseHistoryRepository exerciseHistoryRepo, List<Workout> workouts)
        {
            foreach (var wo in workouts)
            {
                var fullWo = await workoutRepo.GetGroupByGlobalId(wo.GlobalId);
                // if it was ongoing
                if (fullWo == null || (fullWo.CurrentWorkoutHistoryId == null && fullWo.CurrentExerciseHistoryId == null))
                {
                    continue;
                }

                // The history stays null when no current history id is set, which skips both
                // completion steps below but still resets the workout.
                WorkoutHistory woHistory = null;
                if (fullWo.CurrentWorkoutHistoryId != null)
                {
                    woHistory = await workoutHistoryRepo.GetWorkoutHistoryOnly(fullWo.CurrentWorkoutHistoryId.Value);
                }

                // complete current exercise
                ExerciseHistory exHistory = null;
                if (fullWo.CurrentExerciseHistoryId != null)
                {
                    exHistory = await exerciseHistoryRepo.GetExerciseHistory(fullWo.CurrentExerciseHistoryId.Value);
                }
                // The round is completed only when both history records were found and a current
                // exercise index exists to identify the exercise it belongs to.
                if (woHistory != null && exHistory != null && fullWo.CurrentExerciseHistoryId != null && fullWo.CurrentExerciseIndex != null)
                {
                    fullWo.CompleteExerciseHistory(exHistory, woHistory);
                    await exerciseHistoryRepo.UpdateExerciseHistory(exHistory);
                    await workoutHistoryRepo.UpdateHistoryOnly(woHistory);
                }

                // complete workout
                if (woHistory != null)
                {
                    // The workout history is completed whenever it was found, even without a
                    // current round.
                    await workoutHistoryRepo.CompleteWorkoutHistory(fullWo, woHistory, null);
                }

                fullWo.ResetMainTime();
                fullWo.ResetTTime();
                // The index must be read before the reset below clears it, otherwise the current
                // exercise would keep its rest flag.
                if (fullWo.CurrentExerciseIndex != null)
                {
                    fullWo.Exercises[fullWo.CurrentExerciseIndex.Value].IsCurrentlyRest = false;
                }
                fullWo.CurrentExerciseIndex = null;
                fullWo.CurrentWorkoutSet = 0;
                fullWo.TotalProgressSec = 0;
                // Progress and mode fields return to their configured starting values: the maximum
                // becomes the warmup time, and the automatic-advance and announcement settings are
                // copied from their defaults.
                fullWo.MaxTotalProgressSec = fullWo.TotalWarmupSec;
                fullWo.CurrentAutoMoveNext = fullWo.AutoMoveNext;
                fullWo.CurrentAnnouncement = fullWo.WarmupAnnouncement;
                fullWo.CurrentWorkoutHistoryId = null;
                fullWo.CurrentExerciseHistoryId = null;

                // Saves the reset workout and its exercises. The caller then overwrites the
                // workout by global id with the server version.
                await workoutRepo.UpdateGroupAndExercises(fullWo);
            }
        }
    }
}
