/*
 * Stores and edits ExerciseHistory rows through the shared ISQLService, mostly with parameterised
 * SQL keyed by RoundHistoryId or GlobalId. Local edits (UpdateExerciseHistory, UpdateQuantity,
 * UpdateExerciseHistoryNote) stamp the row's LastModifiedUTC with one DateTime.UtcNow.Ticks value.
 * They copy that same tick to the ShadowExerciseHistory row with the matching GlobalId.
 * InsertExerciseHistory stamps only the row itself. Insert and update re-apply the _HistoryId
 * captured before the ORM call through EnsureWorkoutHistoryId. The UpgradeToV* methods rewrite
 * columns across existing rows, and UpdateByGlobalId and DeleteByGlobalId apply given rows as they
 * are, keeping each row's own LastModifiedUTC.
 */
using FenbeVel.FitMate.Forms.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public class ExerciseHistoryRepository : ARepository, IExerciseHistoryRepository
    {
        /// <summary>
        /// Returns every history row of one exercise, grouped by _HistoryId with higher ids first
        /// and, within one _HistoryId, earliest StartTime first.
        /// </summary>
        private const string GET_PROGRESS
            = "SELECT * FROM ExerciseHistory WHERE ExerciseGlobalId = ? ORDER BY _HistoryId DESC, StartTime ASC";
        private const string UPGRADE_V1
            = "UPDATE ExerciseHistory SET ColorCode = ?, RestColorCode = ?, GlobalId = ?, WorkoutHistoryGlobalId = ?, ExerciseGlobalId = ? WHERE RoundHistoryId = ?";
        private const string UPGRADE_V3
            = "UPDATE ExerciseHistory SET LastModifiedUTC = ? WHERE RoundHistoryId = ?";
        private const string UPGRADE_V4
            = "UPDATE ExerciseHistory SET SetGoalHr=SetHr, SetGoalMin=SetMin, SetGoalSec=SetSec, RestGoalHr=RestHr, RestGoalMin=RestMin, RestGoalSec=RestSec, LastModifiedUTC = ?";
        private const string UPDATE_BY_GLOBAL_ID
            = "UPDATE ExerciseHistory SET StartTime = ?, RoundName = ?, SetHr = ?, SetMin = ?, SetSec = ?, NoRest = ?, RestHr = ?, RestMin = ?, RestSec = ?, WorkoutSetNumber = ?, ColorCode = ?, RestColorCode = ?, WorkoutHistoryGlobalId = ?, ExerciseGlobalId = ?, ExerciseTrainingOrder = ?, ExerciseOrder = ?, LastModifiedUTC = ?, Type = ?, Unit = ?, Quantity = ?, QuantityGoal = ?, Note = ?, SetGoalHr = ?, SetGoalMin = ?, SetGoalSec = ?, RestGoalHr = ?, RestGoalMin = ?, RestGoalSec = ?, SetGoalReached = ?, RestGoalReached = ? WHERE GlobalId = ?";
        private const string DELETE_BY_GLOBAL_ID = "DELETE FROM ExerciseHistory WHERE GlobalId = ?";
        private const string UPDATE_QUANTITY
           = "UPDATE ExerciseHistory SET Quantity = ? WHERE RoundHistoryId = ? ";
        private const string UPDATE_NOTE
           = "UPDATE ExerciseHistory SET Note = ? WHERE RoundHistoryId = ?";
        private const string UPDATE_LAST_MODIFIED_TIME
           = "UPDATE ExerciseHistory SET LastModifiedUTC = ? WHERE RoundHistoryId = ?";
        private const string UPDATE_SHADOW_EXERCISE_HISTORY
           = "UPDATE ShadowExerciseHistory SET LastModifiedUTC = ? WHERE GlobalId = ?";

        public async Task<ExerciseHistory> GetExerciseHistory(int exerciseHistoryId)
        {
            return await sqlService.QueryAsync<ExerciseHistory>(exerciseHistoryId);
        }

        public async Task<List<ExerciseHistory>> GetProgress(string exerciseGlobalId)
        {
            return await sqlService.QueryAsyncByQuery<ExerciseHistory>(GET_PROGRESS, exerciseGlobalId);
        }

        /// <summary>
        /// When preserveLastModifiedUTC is true the incoming LastModifiedUTC is written unchanged;
        /// otherwise it is replaced with the current UTC tick. Unlike the update paths, no shadow
        /// row is touched. Null input does nothing.
        /// </summary>
        public async Task InsertExerciseHistory(ExerciseHistory eh, bool preserveLastModifiedUTC)
        {
            if (eh != null)
            {
                if (!preserveLastModifiedUTC)
                {
                    eh.LastModifiedUTC = DateTime.UtcNow.Ticks;
                }
                // Captured before InsertAsync so that EnsureWorkoutHistoryId can write it back if
                // the object reports _HistoryId 0 afterwards.
                var targetId = eh._HistoryId;
                await sqlService.InsertAsync(eh);
                await EnsureWorkoutHistoryId(eh, targetId);
            }
        }

        public async Task UpdateExerciseHistory(ExerciseHistory eh)
        {
            if (eh != null)
            {
                // One tick value is shared so the row and its shadow row end up with identical
                // LastModifiedUTC values.
                long nowTick = DateTime.UtcNow.Ticks;
                eh.LastModifiedUTC = nowTick;
                var targetId = eh._HistoryId;
                await sqlService.UpdateAsync(eh);
                await EnsureWorkoutHistoryId(eh, targetId);
                // Matches the shadow row by GlobalId; if no shadow row has that GlobalId, the
                // statement changes nothing.
                await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE_HISTORY, nowTick, eh.GlobalId);
            }
        }

        public async Task UpgradeToV1(IEnumerable<ExerciseHistory> exerciseHistories)
        {
            // One UPDATE per row, keyed by RoundHistoryId, copying the in-memory colour codes and
            // global ids into the stored row.
            foreach (var i in exerciseHistories)
            {
                await sqlService.ExecuteAsync(UPGRADE_V1,
                    i.ColorCode, i.RestColorCode,
                    i.GlobalId, i.WorkoutHistoryGlobalId,
                    i.ExerciseGlobalId, i.RoundHistoryId);
            }
        }

        public async Task UpgradeToV3(IEnumerable<ExerciseHistory> exerciseHistories)
        {
            foreach (var i in exerciseHistories)
            {
                // Writes each item's existing LastModifiedUTC back, not the current time.
                await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME,
                    i.LastModifiedUTC, i.RoundHistoryId);
            }
        }

        public async Task UpgradeToV4()
        {
            // No WHERE clause: every row gets its current set and rest durations copied into the
            // goal columns, and all rows share one LastModifiedUTC tick.
            await sqlService.ExecuteAsync(UPGRADE_V4, DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Runs only when the object's _HistoryId is 0 and RoundHistoryId is non-zero, then writes
        /// targetId into _HistoryId of the row with that RoundHistoryId. Example: targetId 12, and
        /// the object reads _HistoryId 0 and RoundHistoryId 40 after the call, so row 40 gets
        /// _HistoryId 12. If targetId was itself 0 the write stores 0.
        /// </summary>
        private async Task EnsureWorkoutHistoryId(ExerciseHistory eh, int targetId)
        {
            if (eh._HistoryId == 0 && eh.RoundHistoryId != 0)
            {
                await sqlService.ExecuteAsync("Update ExerciseHistory SET _HistoryId = ? WHERE RoundHistoryId = ?",
                    targetId,
                    eh.RoundHistoryId);
            }
        }

        public async Task DeleteByGlobalId(IEnumerable<string> ids)
        {
            // Each id gets its own DELETE; an unknown or repeated id deletes nothing more, and
            // ShadowExerciseHistory is left unchanged.
            foreach (var i in ids)
            {
                await sqlService.ExecuteAsync(DELETE_BY_GLOBAL_ID, i);
            }
        }

        public async Task<List<ExerciseHistory>> GetExerciseHistories(int workoutHistoryId)
        {
            // Selects rows whose _HistoryId equals workoutHistoryId, ordered by RoundHistoryId
            // ascending.
            return await sqlService.QueryAsyncAscending<ExerciseHistory, int>(
                e => e._HistoryId == workoutHistoryId,
                e => e.RoundHistoryId);
        }

        public async Task UpdateByGlobalId(IEnumerable<ExerciseHistory> exerciseHistories)
        {
            foreach (var i in exerciseHistories)
            {
                // Argument order must match the thirty SET placeholders of UPDATE_BY_GLOBAL_ID,
                // followed by GlobalId for the WHERE clause. LastModifiedUTC is taken from the
                // item, not restamped.
                await sqlService.ExecuteAsync(UPDATE_BY_GLOBAL_ID,
                    i.StartTime, i.RoundName, i.SetHr, i.SetMin,
                    i.SetSec, i.NoRest, i.RestHr, i.RestMin, i.RestSec,
                    i.WorkoutSetNumber, i.ColorCode, i.RestColorCode,
                    i.WorkoutHistoryGlobalId, i.ExerciseGlobalId,
                    i.ExerciseTrainingOrder, i.ExerciseOrder, i.LastModifiedUTC,
                    i.Type, i.Unit,
                    i.Quantity, i.QuantityGoal, i.Note,
                    i.SetGoalHr, i.SetGoalMin, i.SetGoalSec, i.RestGoalHr, i.RestGoalMin, i.RestGoalSec,
                    i.SetGoalReached, i.RestGoalReached,
                    i.GlobalId);
            }
        }

        public async Task UpdateQuantity(int exerciseHistoryId, string globalId, double resultNum)
        {
            // Three separate statements share this tick: the quantity and the local
            // LastModifiedUTC are written by RoundHistoryId, then the shadow timestamp by
            // globalId.
            long nowTick = DateTime.UtcNow.Ticks;
            await sqlService.ExecuteAsync(UPDATE_QUANTITY, resultNum, exerciseHistoryId);
            await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME, nowTick, exerciseHistoryId);
            await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE_HISTORY, nowTick, globalId);
        }

        public async Task UpdateExerciseHistoryNote(int exerciseHistoryId, string globalId, string note)
        {
            // An id of 0 skips all three writes.
            if (exerciseHistoryId != 0)
            {
                var nowTick = DateTime.UtcNow.Ticks;
                await sqlService.ExecuteAsync(UPDATE_NOTE, note, exerciseHistoryId);
                await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME, nowTick, exerciseHistoryId);
                await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE_HISTORY, nowTick, globalId);
            }
        }
    }
}
