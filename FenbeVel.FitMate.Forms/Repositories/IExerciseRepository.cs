/*
 * Async persistence contract for Exercise rows: single inserts, updates and deletes, replacing the
 * exercises of one workout group, GlobalId-keyed bulk update and delete, note updates, and the
 * schema upgrade steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface IExerciseRepository
    {
        Task InsertExercise(Exercise exercise);
        Task UpdateExercises(int targetGroupId, IEnumerable<Exercise> exercises);
        Task UpdateExercise(Exercise exercise);
        Task DeleteExercise(int id);
        Task UpgradeToV1(IEnumerable<Exercise> exercises);
        Task UpgradeToV3(Exercise exercise);
        Task UpgradeToV4();
        Task UpdateByGlobalId(IEnumerable<Exercise> exercises);
        Task DeleteByGlobalId(IEnumerable<string> ids);
        Task UpdateExerciseNote(Exercise exercise);
    }
}
