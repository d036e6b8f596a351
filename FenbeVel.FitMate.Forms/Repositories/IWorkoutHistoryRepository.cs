/*
 * Async persistence contract for WorkoutHistory rows. It offers several read shapes: one row or
 * all rows, with or without children, by start-time range, by workout GlobalId, or from a
 * last-modified value. It also covers inserts and updates, the Strava flag, deletes by id, by
 * GlobalId or of old ongoing runs, note edits, the schema upgrades, and completing a run with
 * access to the Strava service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface IWorkoutHistoryRepository
    {
        /// <summary>
        /// The parameter names give a half-open start-time range, with the minimum included and the
        /// maximum excluded.
        /// </summary>
        Task<List<WorkoutHistory>> GetWorkoutHistoriesOrderByStartTimeAsc(long minStartTimeInclusive, long maxStartTimeExclusive);
        Task<List<WorkoutHistory>> GetWorkoutHistoriesFromWorkoutOrderByStartTimeDesc(string workoutGlobalId);
        Task<WorkoutHistory> GetWorkoutHistoryOnly(int id);
        Task<WorkoutHistory> GetWorkoutHistoryWithChildren(int id);
        Task<List<WorkoutHistory>> GetWorkoutHistoriesWithoutChildrenOrderByStartTimeDesc();
        Task<List<WorkoutHistory>> GetWorkoutHistoriesWithChildren();
        Task<List<WorkoutHistory>> GetWorkoutHistoriesWithChildrenByMinLastModified(long lastModified);
        Task InsertWorkoutHistory(WorkoutHistory wh);
        Task UpdateHistoryOnly(WorkoutHistory wh);
        Task UpdateHasStrava(WorkoutHistory wh);
        Task UpdateHistoryWithChildren(WorkoutHistory wh);
        Task DeleteWorkout(int historyId);
        Task DeleteOldWorkout(long maxOnGoingStartTime);
        Task UpgradeToV1(IEnumerable<WorkoutHistory> workoutHistories);
        Task UpgradeToV3(IEnumerable<WorkoutHistory> workoutHistories);
        Task UpgradeToV4();
        Task UpdateByGlobalId(IEnumerable<WorkoutHistory> workoutHistories);
        Task DeleteByGlobalId(IEnumerable<string> ids);
        Task CompleteWorkoutHistory(Workout currentWorkout, WorkoutHistory woHistory, IStravaService stravaService);
        Task UpdateWorkoutHistoryNote(int id, string globalId, string note);
    }
}
