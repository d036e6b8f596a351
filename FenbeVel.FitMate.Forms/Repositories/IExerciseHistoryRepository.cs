/*
 * Async persistence contract for ExerciseHistory rows. It covers lookup by row id, progress for
 * one exercise's GlobalId, the histories of one workout history, inserts and updates, targeted
 * updates of quantity and note, bulk update and delete keyed by GlobalId for sync, and the schema
 * upgrade steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface IExerciseHistoryRepository
    {
        Task<ExerciseHistory> GetExerciseHistory(int exerciseHistoryId);
        Task<List<ExerciseHistory>> GetProgress(string exerciseGlobalId);
        Task InsertExerciseHistory(ExerciseHistory eh, bool preserveLastModifiedUTC);
        Task UpdateExerciseHistory(ExerciseHistory eh);
        Task UpgradeToV1(IEnumerable<ExerciseHistory> exerciseHistories);
        Task UpgradeToV3(IEnumerable<ExerciseHistory> exerciseHistories);
        Task UpgradeToV4();
        Task DeleteByGlobalId(IEnumerable<string> ids);
        Task<List<ExerciseHistory>> GetExerciseHistories(int workoutHistoryId);
        Task UpdateByGlobalId(IEnumerable<ExerciseHistory> exerciseHistories);
        Task UpdateQuantity(int exerciseHistoryId, string globalId, double resultNum);
        Task UpdateExerciseHistoryNote(int exerciseHistoryId, string globalId, string note);
    }
}
