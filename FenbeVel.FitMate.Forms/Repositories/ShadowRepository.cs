/*
 * Manages four shadow tables, ShadowExercise, ShadowExerciseHistory, ShadowWorkout and
 * ShadowWorkoutHistory, whose rows are matched by GlobalId and carry a LastModifiedUTC tick. Each
 * table gets the same operations: bulk insert, read all, read rows modified at or after a tick,
 * update only the timestamp, and delete by GlobalId. ClearShadows empties all four. The exercise
 * and exercise-history repositories restamp these rows with the tick they write to their own
 * tables, so reading by minimum LastModifiedUTC yields shadow rows changed since a given point.
 */
using FenbeVel.FitMate.Forms.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public class ShadowRepository : ARepository, IShadowRepository
    {
        /// <summary>
        /// The comparison is inclusive: with a threshold of 1000, a row stamped exactly 1000 is
        /// returned along with later ones.
        /// </summary>
        private const string GET_EXERCISE = "SELECT * FROM ShadowExercise WHERE LastModifiedUTC >= ?";
        private const string GET_EXERCISE_HISTORY = "SELECT * FROM ShadowExerciseHistory WHERE LastModifiedUTC >= ?";
        private const string GET_WORKOUT = "SELECT * FROM ShadowWorkout WHERE LastModifiedUTC >= ?";
        private const string GET_WORKOUT_HISTORY = "SELECT * FROM ShadowWorkoutHistory WHERE LastModifiedUTC >= ?";

        /// <summary>
        /// No WHERE clause; each of these empties its whole table.
        /// </summary>
        private const string DELETE_ALL_EXERCISE = "DELETE FROM ShadowExercise";
        private const string DELETE_ALL_EXERCISE_HISTORY = "DELETE FROM ShadowExerciseHistory";
        private const string DELETE_ALL_WORKOUT = "DELETE FROM ShadowWorkout";
        private const string DELETE_ALL_WORKOUT_HISTORY = "DELETE FROM ShadowWorkoutHistory";

        /// <summary>
        /// Each deletes a single shadow row by GlobalId; a GlobalId with no row deletes nothing.
        /// </summary>
        private const string DELETE_EXERCISE = "DELETE FROM ShadowExercise WHERE GlobalId = ?";
        private const string DELETE_EXERCISE_HISTORY = "DELETE FROM ShadowExerciseHistory WHERE GlobalId = ?";
        private const string DELETE_WORKOUT = "DELETE FROM ShadowWorkout WHERE GlobalId = ?";
        private const string DELETE_WORKOUT_HISTORY = "DELETE FROM ShadowWorkoutHistory WHERE GlobalId = ?";

        /// <summary>
        /// Only LastModifiedUTC changes; the other columns of the shadow row are left as stored.
        /// </summary>
        private const string UPDATE_EXERCISE = "UPDATE ShadowExercise SET LastModifiedUTC = ? WHERE GlobalId = ?";
        private const string UPDATE_EXERCISE_HISTORY = "UPDATE ShadowExerciseHistory SET LastModifiedUTC = ? WHERE GlobalId = ?";
        private const string UPDATE_WORKOUT = "UPDATE ShadowWorkout SET LastModifiedUTC = ? WHERE GlobalId = ?";
        private const string UPDATE_WORKOUT_HISTORY = "UPDATE ShadowWorkoutHistory SET LastModifiedUTC = ? WHERE GlobalId = ?";

        /// <summary>
        /// One DELETE per item, and only GlobalId is read from each; the three methods below follow
        /// the same pattern for their tables.
        /// </summary>
        public async Task DeleteExercises(IEnumerable<ShadowExercise> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(DELETE_EXERCISE, i.GlobalId);
            }
        }

        public async Task DeleteExerciseHistories(IEnumerable<ShadowExerciseHistory> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(DELETE_EXERCISE_HISTORY, i.GlobalId);
            }
        }

        public async Task DeleteWorkouts(IEnumerable<ShadowWorkout> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(DELETE_WORKOUT, i.GlobalId);
            }
        }

        public async Task DeleteWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(DELETE_WORKOUT_HISTORY, i.GlobalId);
            }
        }

        /// <summary>
        /// Returns every shadow row regardless of timestamp, as do the three readers below.
        /// </summary>
        public async Task<List<ShadowExerciseHistory>> GetExerciseHistories()
        {
            return await sqlService.QueryAllAsync<ShadowExerciseHistory>();
        }

        public async Task<List<ShadowExercise>> GetExercises()
        {
            return await sqlService.QueryAllAsync<ShadowExercise>();
        }

        public async Task<List<ShadowWorkoutHistory>> GetWorkoutHistories()
        {
            return await sqlService.QueryAllAsync<ShadowWorkoutHistory>();
        }

        public async Task<List<ShadowWorkout>> GetWorkouts()
        {
            return await sqlService.QueryAllAsync<ShadowWorkout>();
        }

        /// <summary>
        /// The whole collection goes to InsertAllAsync, and an empty input is passed through as is.
        /// </summary>
        public async Task InsertExercises(IEnumerable<ShadowExercise> input)
        {
            await sqlService.InsertAllAsync(input);
        }

        public async Task InsertExerciseHistories(IEnumerable<ShadowExerciseHistory> input)
        {
            await sqlService.InsertAllAsync(input);
        }

        public async Task InsertWorkouts(IEnumerable<ShadowWorkout> input)
        {
            // Only this insert checks for an empty collection before calling InsertAllAsync.
            if (input.Any())
            {
                await sqlService.InsertAllAsync(input);
            }
        }

        public async Task InsertWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input)
        {
            await sqlService.InsertAllAsync(input);
        }

        /// <summary>
        /// Copies each item's own LastModifiedUTC to the row with its GlobalId rather than stamping
        /// the current time.
        /// </summary>
        public async Task UpdateExercises(IEnumerable<ShadowExercise> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(UPDATE_EXERCISE, i.LastModifiedUTC, i.GlobalId);
            }
        }

        public async Task UpdateExerciseHistories(IEnumerable<ShadowExerciseHistory> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(UPDATE_EXERCISE_HISTORY, i.LastModifiedUTC, i.GlobalId);
            }
        }

        public async Task UpdateWorkouts(IEnumerable<ShadowWorkout> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(UPDATE_WORKOUT, i.LastModifiedUTC, i.GlobalId);
            }
        }

        public async Task UpdateWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input)
        {
            foreach (var i in input)
            {
                await sqlService.ExecuteAsync(UPDATE_WORKOUT_HISTORY, i.LastModifiedUTC, i.GlobalId);
            }
        }

        /// <summary>
        /// Four separate statements run in this order; if one throws, the tables after it are not
        /// cleared.
        /// </summary>
        public async Task ClearShadows()
        {
            await sqlService.ExecuteAsync(DELETE_ALL_EXERCISE);
            await sqlService.ExecuteAsync(DELETE_ALL_EXERCISE_HISTORY);
            await sqlService.ExecuteAsync(DELETE_ALL_WORKOUT);
            await sqlService.ExecuteAsync(DELETE_ALL_WORKOUT_HISTORY);
        }

        /// <summary>
        /// Passes lastModified as the single parameter of the inclusive GET_WORKOUT query; the
        /// three methods below do the same for their tables.
        /// </summary>
        public async Task<List<ShadowWorkout>> GetWorkoutsByMinLastModified(long lastModified)
        {
            return await sqlService.QueryAsyncByQuery<ShadowWorkout>(GET_WORKOUT, lastModified);
        }

        public async Task<List<ShadowExercise>> GetExercisesByMinLastModified(long lastModified)
        {
            return await sqlService.QueryAsyncByQuery<ShadowExercise>(GET_EXERCISE, lastModified);
        }

        public async Task<List<ShadowWorkoutHistory>> GetWorkoutHistoriesByMinLastModified(long lastModified)
        {
            return await sqlService.QueryAsyncByQuery<ShadowWorkoutHistory>(GET_WORKOUT_HISTORY, lastModified);
        }

        public async Task<List<ShadowExerciseHistory>> GetExerciseHistoriesByMinLastModified(long lastModified)
        {
            return await sqlService.QueryAsyncByQuery<ShadowExerciseHistory>(GET_EXERCISE_HISTORY, lastModified);
        }
    }
}
