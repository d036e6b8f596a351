/*
 * Async storage contract for the four shadow kinds: exercises, exercise histories, workouts and
 * workout histories. Each kind can be read in full, read from a last-modified value, and inserted,
 * updated or deleted in bulk. ClearShadows empties them. Every bulk method takes a sequence, so
 * single records are wrapped by the caller or by the default member below.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface IShadowRepository
    {
        Task DeleteExercises(IEnumerable<ShadowExercise> input);
        Task DeleteExerciseHistories(IEnumerable<ShadowExerciseHistory> input);
        Task DeleteWorkouts(IEnumerable<ShadowWorkout> input);
        Task DeleteWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input);
        Task<List<ShadowExerciseHistory>> GetExerciseHistories();
        Task<List<ShadowExercise>> GetExercises();
        Task<List<ShadowWorkoutHistory>> GetWorkoutHistories();
        Task<List<ShadowWorkout>> GetWorkouts();
        Task InsertExercises(IEnumerable<ShadowExercise> input);
        Task InsertExerciseHistories(IEnumerable<ShadowExerciseHistory> input);
        Task InsertWorkouts(IEnumerable<ShadowWorkout> input);
        Task InsertWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input);
        Task UpdateExercises(IEnumerable<ShadowExercise> input);
        Task UpdateExerciseHistories(IEnumerable<ShadowExerciseHistory> input);
        Task UpdateWorkouts(IEnumerable<ShadowWorkout> input);
        /// <summary>
        /// A default interface member that wraps one shadow in a one-element array and forwards it
        /// to the sequence overload, so implementers only write the bulk version.
        /// </summary>
        Task UpdateWorkouts(ShadowWorkout input) => UpdateWorkouts(new[] { input });
        Task UpdateWorkoutHistories(IEnumerable<ShadowWorkoutHistory> input);
        Task ClearShadows();
        Task<List<ShadowWorkout>> GetWorkoutsByMinLastModified(long lastModified);
        Task<List<ShadowExercise>> GetExercisesByMinLastModified(long lastModified);
        Task<List<ShadowWorkoutHistory>> GetWorkoutHistoriesByMinLastModified(long lastModified);
        Task<List<ShadowExerciseHistory>> GetExerciseHistoriesByMinLastModified(long lastModified);
    }
}
