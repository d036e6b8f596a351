/*
 * Async persistence contract for Workout rows. It covers reading one group by id or GlobalId, all
 * groups with their exercises or only those other than the current one or changed from a
 * last-modified value, inserting and updating a group alone or together with its exercises,
 * deleting, GlobalId-keyed sync updates and deletes, note updates, and the upgrade steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface IWorkoutRepository
    {
        Task<Workout> GetGroup(int groupId);
        Task<List<Workout>> GetNonCurrentWorkoutWithExercises(int currentGroupId);
        Task<List<Workout>> GetWorkoutsWithExercises();
        Task<List<Workout>> GetWorkoutsWithExercisesByMinLastModified(long lastModified);
        Task InsertGroup(Workout newGroup);
        Task UpdateGroup(Workout group);
        Task UpdateGroupAndExercises(Workout group);
        Task DeleteWorkout(int id);
        Task UpgradeToV1(IEnumerable<Workout> workouts);
        Task UpgradeToV2(Workout workout);
        Task UpgradeToV3(Workout workout);
        Task UpgradeToV4();
        Task<Workout> GetGroupByGlobalId(string id);
        Task UpdateByGlobalId(IEnumerable<Workout> workouts);
        Task DeleteByGlobalId(IEnumerable<string> ids);
        Task UpdateWorkoutNote(Workout wo);
    }
}
