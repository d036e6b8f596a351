/*
 * Persists Exercise rows through the shared ISQLService, combining ORM insert and update calls
 * with parameterised SQL keyed by ExerciseId or GlobalId. Edit paths stamp LastModifiedUTC with
 * one DateTime.UtcNow.Ticks value and copy that tick to the ShadowExercise row with the same
 * GlobalId. Inserts and deletes leave the shadow table alone. After an insert or update,
 * EnsureGroupIdSet writes a group id into _GroupId when the object reports 0 there. The
 * UpgradeToV* methods rewrite columns on existing rows, and UpdateByGlobalId and DeleteByGlobalId
 * apply given rows by GlobalId, keeping each row's own LastModifiedUTC.
 */
using FenbeVel.FitMate.Forms.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public class ExerciseRepository : ARepository, IExerciseRepository
    {
        private const string UPGRADE_V1
           = "UPDATE Exercise SET ColorCode = ?, RestColorCode = ?, GlobalId = ?, WorkoutGlobalId = ? WHERE ExerciseId = ?";
        private const string UPGRADE_V3
           = "UPDATE Exercise SET LastModifiedUTC = ? WHERE ExerciseId = ?";
        private const string UPGRADE_V4
           = "UPDATE Exercise SET AutoMoveNextSet = 1, AutoMoveNextRest = 1, LastModifiedUTC = ?";
        private const string UPDATE_BY_GLOBAL_ID
            = "UPDATE Exercise SET ExerciseName = ?, SetHr = ?, SetMin = ?, SetSec = ?, TotalSetSec = ?, RestHr = ?, RestMin = ?, RestSec = ?, TotalRestSec = ?, NoRest = ?, SameRestSet = ?, ExerciseOrder = ?, ColorCode = ?, RestColorCode = ?, WorkoutGlobalId = ?, LastModifiedUTC = ?, Type = ?, Unit = ?, QuantityGoal = ?, Note = ?, AutoMoveNextSet = ?, AutoMoveNextRest = ?, SetAnnouncement = ?, RestAnnouncement = ?, QuantityStepGoal = ?, SetAnnouncementType = ? WHERE GlobalId = ?";
        private const string UPDATE_NOTE
           = "UPDATE Exercise SET Note = ? WHERE ExerciseId = ?";
        private const string UPDATE_LAST_MODIFIED_TIME
           = "UPDATE Exercise SET LastModifiedUTC = ? WHERE ExerciseId = ?";
        private const string DELETE_BY_GLOBAL_ID = "DELETE FROM Exercise WHERE GlobalId = ?";
        private const string UPDATE_SHADOW_EXERCISE = "UPDATE ShadowExercise SET LastModifiedUTC = ? WHERE GlobalId = ?";

        /// <summary>
        /// Null input does nothing. LastModifiedUTC is written as already set on the object, and
        /// _GroupId is captured before InsertAsync so EnsureGroupIdSet can write it back.
        /// </summary>
        public async Task InsertExercise(Exercise exercise)
        {
            if (exercise != null)
            {
                var targetGroupId = exercise._GroupId;
                await sqlService.InsertAsync(exercise);
                await EnsureGroupIdSet(exercise, targetGroupId);
            }
        }

        /// <summary>
        /// All exercises receive the same tick before the batch UpdateAllAsync. Afterwards, every
        /// exercise whose _GroupId reads 0 gets targetGroupId (the parameter, not its own earlier
        /// value), and its shadow row is restamped with that tick.
        /// </summary>
        public async Task UpdateExercises(int targetGroupId, IEnumerable<Exercise> exercises)
        {
            long nowTick = DateTime.UtcNow.Ticks;
            foreach (var i in exercises)
            {
                i.LastModifiedUTC = nowTick;
            }
            await sqlService.UpdateAllAsync(exercises);
            foreach (var i in exercises)
            {
                await EnsureGroupIdSet(i, targetGroupId);
                await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE, nowTick, i.GlobalId);
            }
        }

        public async Task UpdateExercise(Exercise exercise)
        {
            if (exercise != null)
            {
                long nowTick = DateTime.UtcNow.Ticks;
                exercise.LastModifiedUTC = nowTick;
                var targetGroupId = exercise._GroupId;
                await sqlService.UpdateAsync(exercise);
                await EnsureGroupIdSet(exercise, targetGroupId);
                await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE, nowTick, exercise.GlobalId);
            }
        }

        /// <summary>
        /// Deletes by primary key only; the ShadowExercise row is not touched.
        /// </summary>
        public async Task DeleteExercise(int id)
        {
            await sqlService.DeleteAsync<Exercise>(id);
        }

        public async Task UpgradeToV1(IEnumerable<Exercise> exercises)
        {
            foreach (var i in exercises)
            {
                await sqlService.ExecuteAsync(UPGRADE_V1, i.ColorCode, i.RestColorCode, i.GlobalId, i.WorkoutGlobalId, i.ExerciseId);
            }
        }
        /// <summary>
        /// Takes one exercise per call and writes back its existing LastModifiedUTC.
        /// </summary>
        public async Task UpgradeToV3(Exercise exercise)
        {
            await sqlService.ExecuteAsync(UPGRADE_V3, exercise.LastModifiedUTC, exercise.ExerciseId);
        }

        public async Task UpgradeToV4()
        {
            // No WHERE clause: every exercise gets AutoMoveNextSet and AutoMoveNextRest set to 1
            // and the same LastModifiedUTC tick.
            await sqlService.ExecuteAsync(UPGRADE_V4, DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Returns the affected row count, or 0 when skipped because ExerciseId is 0 or _GroupId is
        /// already non-zero; callers in this class ignore the result. Example: groupId 5,
        /// ExerciseId 9 and _GroupId 0 give an UPDATE on row 9 that sets _GroupId to 5.
        /// </summary>
        private async Task<int> EnsureGroupIdSet(Exercise ex, int groupId)
        {
            var retVal = 0;
            if (ex.ExerciseId != 0 && ex._GroupId == 0)
            {
                retVal = await sqlService.ExecuteAsync("UPDATE Exercise SET _GroupId = ? WHERE ExerciseId = ?", groupId, ex.ExerciseId);
            }
            return retVal;
        }

        public async Task UpdateByGlobalId(IEnumerable<Exercise> exercises)
        {
            foreach (var i in exercises)
            {
                // Argument order must match the twenty-six SET placeholders of
                // UPDATE_BY_GLOBAL_ID, followed by GlobalId for the WHERE clause.
                await sqlService.ExecuteAsync(UPDATE_BY_GLOBAL_ID,
                    i.ExerciseName, i.SetHr, i.SetMin, i.SetSec, i.TotalSetSec, i.RestHr, i.RestMin, i.RestSec,
                    i.TotalRestSec, i.NoRest, i.SameRestSet, i.ExerciseOrder, i.ColorCode, i.RestColorCode,
                    i.WorkoutGlobalId, i.LastModifiedUTC, i.Type, i.Unit, i.QuantityGoal, i.Note,
                    i.AutoMoveNextSet, i.AutoMoveNextRest, i.SetAnnouncement, i.RestAnnouncement, 
                    i.QuantityStepGoal, i.SetAnnouncementType,
                    i.GlobalId);
            }
        }

        public async Task DeleteByGlobalId(IEnumerable<string> ids)
        {
            foreach (var i in ids)
            {
                // One DELETE per id; ShadowExercise rows are left as they are.
                await sqlService.ExecuteAsync(DELETE_BY_GLOBAL_ID, i);
            }
        }

        public async Task UpdateExerciseNote(Exercise exercise)
        {
            // Writes the note, the local timestamp and the shadow timestamp as three statements
            // sharing one tick; only null input is skipped.
            if (exercise != null)
            {
                var nowTick = DateTime.UtcNow.Ticks;
                await sqlService.ExecuteAsync(UPDATE_NOTE, exercise.Note, exercise.ExerciseId);
                await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME, nowTick, exercise.ExerciseId);
                await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE, nowTick, exercise.GlobalId);
            }
        }
    }
}
