/*
 * Loads workouts with their exercises and repairs ordering on the way out, renumbering
 * ExerciseOrder to list positions and clamping CurrentExerciseIndex. Each corrected exercise is
 * written straight to the Exercise table, and the workout is resaved with a fresh tick when
 * anything changed. Writes stamp LastModifiedUTC on the workout and on the matching ShadowWorkout
 * and ShadowExercise rows by GlobalId with one shared tick. Deleting a workout also deletes
 * exercises whose _GroupId matches it. Bulk methods apply schema upgrades and GlobalId-keyed
 * updates or deletes.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenbeVel.FitMate.Forms.Repositories
{
	public class WorkoutRepository : ARepository, IWorkoutRepository
	{
		const string EXERCISE_IS_CURRENTLY_REST = "UPDATE Exercise SET IsCurrentlyRest = ?, LastModifiedUTC = ? WHERE ExerciseId = ?";
		const string DELETE_EXERCISES = "DELETE FROM Exercise WHERE _GroupId = ?";
		const string UPGRADE_V1 = "UPDATE Workout SET ColorCode = ?, GlobalId = ? WHERE GroupId = ?";
		const string UPGRADE_V2 = "UPDATE Workout SET GroupName = ?, HasWarmupTime = ?, WarmupMin2 = ?, TotalWarmupSec = ? WHERE GroupId = ?";
		const string UPGRADE_V3 = "UPDATE Workout SET LastModifiedUTC = ?, EstimateTotalWorkoutSec = ? WHERE GroupId = ?";
		const string UPGRADE_V4 ="UPDATE Workout SET AutoMoveNext = 1, LastModifiedUTC = ?";
		const string UPDATE_BY_GLOBAL_ID = "UPDATE Workout SET GroupName = ?, HasWarmupTime = ?, WarmupHour = ?, WarmupMin1 = ?, WarmupMin2 = ?, WarmupSec1 = ?, WarmupSec2 = ?, TotalWarmupSec = ?, NumOfWorkoutSets = ?, ColorCode = ?, ExerciseOrder = ?, EstimateTotalWorkoutSec = ?, WarmupNote = ?, AutoMoveNext = ?, LastModifiedUTC = ?, WarmupAnnouncement = ? WHERE GlobalId = ?";
		const string UPDATE_NOTE = "UPDATE Workout SET WarmupNote = ? WHERE GroupId = ?";
		const string UPDATE_LAST_MODIFIED_TIME = "UPDATE Workout SET LastModifiedUTC = ? WHERE GroupId = ?";
		const string DELETE_BY_GLOBAL_ID = "DELETE FROM Workout WHERE GlobalId = ?";

		const string UPDATE_SHADOW_WORKOUT = "UPDATE ShadowWorkout SET LastModifiedUTC = ? WHERE GlobalId = ?";
		const string UPDATE_SHADOW_EXERCISE = "UPDATE ShadowExercise SET LastModifiedUTC = ? WHERE GlobalId = ?";
		/// <summary>
		/// These comparers sort workout lists and each workout's exercise list before renumbering,
		/// so their ordering decides which exercise gets which index.
		/// </summary>
		WorkoutComparer woComparer = new WorkoutComparer();
		ExerciseOrderComparer exeComparer = new ExerciseOrderComparer();

		public async Task<Workout> GetGroup(int groupId)
		{
			var wo = await sqlService.QueryWithChildrenAsync<Workout>(groupId);
			// When the helper reports a change, the exercise rows were already written one by one,
			// so only the workout row is saved here.
			if (await SortAndEnsureCorrectCurrentExIndexAndExOrder(wo)) { // just to make sure the database does not contain garbage
				wo.LastModifiedUTC = DateTime.UtcNow.Ticks;
				await sqlService.UpdateAsync(wo); // no need for update children since ensureCorrect wo EO handles such case
			}
			return wo;
		}
		public async Task<List<Workout>> GetNonCurrentWorkoutWithExercises(int currentGroupId)
		{
			// Returns every workout except the one with currentGroupId, sorted with woComparer
			// before each is normalized.
			var result = await sqlService.QueryWithChildrenAsync<Workout>(workout => workout.GroupId != currentGroupId);
			result.Sort(woComparer);
			foreach (var wo in result)
			{
				if (await SortAndEnsureCorrectCurrentExIndexAndExOrder(wo))
				{ // just to make sure the database does not contain garbage
					wo.LastModifiedUTC = DateTime.UtcNow.Ticks;
					await sqlService.UpdateAsync(wo); // no need for update children since ensureCorrect wo EO handles such case
				}
			}
			return result;
		}
		public async Task<List<Workout>> GetWorkoutsWithExercises()
		{
			// A null condition is passed unchanged to the shared query.
			return await GetWorkoutsWithExercises(null);
		}

		public async Task<List<Workout>> GetWorkoutsWithExercisesByMinLastModified(long lastModified)
		{
			return await GetWorkoutsWithExercises(wo => wo.LastModifiedUTC >= lastModified);
		}

		private async Task<List<Workout>> GetWorkoutsWithExercises(System.Linq.Expressions.Expression<Func<Workout, bool>> condition)
		{
			var result = await sqlService.QueryWithChildrenAsync(condition);
			foreach (var wo in result)
			{
				if (await SortAndEnsureCorrectCurrentExIndexAndExOrder(wo))
				{ // just to make sure the database does not contain garbage
					wo.LastModifiedUTC = DateTime.UtcNow.Ticks;
					await sqlService.UpdateAsync(wo); // no need for update children since ensureCorrect wo EO handles such case
				}
			}
			return result;
		}
		public async Task InsertGroup(Workout newGroup)
		{
			await sqlService.InsertAsync(newGroup);
			// The order check runs after the insert; if any exercise order was reassigned, the
			// group is stamped and saved a second time.
			if (await EnsureCorrectWorkoutExerciseOrderAndId(newGroup))
			{
				newGroup.LastModifiedUTC = DateTime.UtcNow.Ticks;
				await sqlService.UpdateAsync(newGroup);
			}
		}
		public async Task UpdateGroup(Workout group)
		{
			group.LastModifiedUTC = DateTime.UtcNow.Ticks;
			await sqlService.UpdateAsync(group);
			// The shadow workout gets exactly the tick just stored on the group.
			await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT, group.LastModifiedUTC, group.GlobalId);
		}
		public async Task UpdateGroupAndExercises(Workout group)
		{
			if (group == null) return;
			long nowTick = DateTime.UtcNow.Ticks;
			// For each exercise only IsCurrentlyRest and the tick are written, plus its shadow
			// row; other exercise columns are not saved here.
			if (group.Exercises != null)
			{
				foreach (Exercise exe in group.Exercises)
				{
					await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE, nowTick, exe.GlobalId);
					await sqlService.ExecuteAsync(EXERCISE_IS_CURRENTLY_REST, exe.IsCurrentlyRest, nowTick, exe.ExerciseId);
				}
			}
			// The result is ignored because the group is saved below whether or not any order
			// changed.
			await EnsureCorrectWorkoutExerciseOrderAndId(group);
			group.LastModifiedUTC = nowTick;
			await sqlService.UpdateAsync(group);
			await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT, nowTick, group.GlobalId);
		}
		public async Task DeleteWorkout(int id)
		{
			// The workout is deleted by key, then the exercises whose _GroupId equals it.
			await sqlService.DeleteAsync<Workout>(id);
			await sqlService.ExecuteAsync(DELETE_EXERCISES, id);
		}
		public async Task UpgradeToV1(IEnumerable<Workout> workouts)
		{
			foreach (Workout wo in workouts)
			{
				await sqlService.ExecuteAsync(UPGRADE_V1, wo.ColorCode, wo.GlobalId, wo.GroupId);
			}
		}
		public async Task UpgradeToV2(Workout workout)
		{
			await sqlService.ExecuteAsync(UPGRADE_V2, workout.GroupName, workout.HasWarmupTime, workout.WarmupMin2, workout.TotalWarmupSec, workout.GroupId);
		}
		public async Task UpgradeToV3(Workout workout)
		{
			await sqlService.ExecuteAsync(UPGRADE_V3, workout.LastModifiedUTC, workout.EstimateTotalWorkoutSec, workout.GroupId);
		}
		public async Task UpgradeToV4()
		{
			// There is no WHERE clause, so AutoMoveNext is turned on for every workout and all
			// rows get the same tick.
			await sqlService.ExecuteAsync(UPGRADE_V4, DateTime.UtcNow.Ticks);
		}
		private async Task<bool> SortAndEnsureCorrectCurrentExIndexAndExOrder(Workout wo)
		{
			bool isChanged = false;

			// With no exercises the index is cleared; this returns true only if an index had been
			// set, so an empty workout that is already clean is not resaved.
			if (wo.Exercises == null || wo.Exercises.Count == 0) { isChanged = wo.CurrentExerciseIndex != null; wo.CurrentExerciseIndex = null; return isChanged; }

			// An out-of-range index is clamped to the last exercise: with 3 exercises, index 5
			// becomes 2. A negative index is left alone.
			if (wo.CurrentExerciseIndex != null && wo.CurrentExerciseIndex >= wo.Exercises.Count)
			{
				wo.CurrentExerciseIndex = wo.Exercises.Count - 1;
				isChanged = true;
			}

			// After sorting, positions become orders: orders 0, 2, 5 become 0, 1, 2, so the second
			// and third rows are written. Null entries and exercises with ExerciseId 0 are not
			// written but still take a position.
			wo.Exercises.Sort(exeComparer);
			int i = 0;
			foreach (Exercise ex in wo.Exercises)
			{
				if (ex != null && ex.ExerciseOrder != i && ex.ExerciseId != 0)
				{
					ex.ExerciseOrder = i;
					ex.LastModifiedUTC = DateTime.UtcNow.Ticks;
					await sqlService.ExecuteAsync("UPDATE Exercise SET ExerciseOrder = ?, LastModifiedUTC = ? WHERE ExerciseId = ?", i, ex.LastModifiedUTC, ex.ExerciseId);
					isChanged = true;
				}
				i++;
			}
			return isChanged;
		}
		private async Task<bool> EnsureCorrectWorkoutExerciseOrderAndId(Workout wo)
		{
			bool isChanged = false;
			// Unlike the sort variant, this takes list order as given and leaves
			// CurrentExerciseIndex alone.
			if (wo.Exercises?.Count > 0)
			{
				int i = 0;
				foreach (Exercise ex in wo.Exercises)
				{
					if (ex != null && ex.ExerciseId != 0)
					{
						// This moves an exercise under this workout: _GroupId 3 under GroupId 7
						// becomes 7. The write neither stamps the exercise nor sets isChanged.
						if (ex._GroupId != wo.GroupId)
						{
							ex._GroupId = wo.GroupId;
							await sqlService.ExecuteAsync("UPDATE Exercise SET _GroupId = ? WHERE ExerciseId = ?", wo.GroupId, ex.ExerciseId);
						}
						if (i != ex.ExerciseOrder)
						{
							ex.ExerciseOrder = i;
							ex.LastModifiedUTC = DateTime.UtcNow.Ticks;
							isChanged = true;
							await sqlService.ExecuteAsync("UPDATE Exercise SET ExerciseOrder = ?, LastModifiedUTC = ? WHERE ExerciseId = ?", i, ex.LastModifiedUTC, ex.ExerciseId);
						}
					}
					i++;
				}
			}
			return isChanged;
		}
		public async Task<Workout> GetGroupByGlobalId(string id)
		{
			var workouts = await sqlService.QueryWithChildrenAsync<Workout>(w => w.GlobalId == id);
			// Returns null when no workout has the GlobalId; if several match, only the first one
			// returned is used.
			return workouts.FirstOrDefault();
		}
		public async Task UpdateByGlobalId(IEnumerable<Workout> workouts)
		{
			foreach (Workout wo in workouts)
			{
				// Arguments follow the placeholder order in UPDATE_BY_GLOBAL_ID with GlobalId
				// last; an unmatched GlobalId updates nothing.
				await sqlService.ExecuteAsync(UPDATE_BY_GLOBAL_ID, wo.GroupName, wo.HasWarmupTime, wo.WarmupHour, wo.WarmupMin1, wo.WarmupMin2, wo.WarmupSec1, wo.WarmupSec2, wo.TotalWarmupSec, wo.NumOfWorkoutSets, wo.ColorCode, wo.ExerciseOrder, wo.EstimateTotalWorkoutSec, wo.WarmupNote, wo.AutoMoveNext, wo.LastModifiedUTC, wo.WarmupAnnouncement, wo.GlobalId);
			}
		}
		public async Task DeleteByGlobalId(IEnumerable<string> ids)
		{
			foreach (string id in ids)
			{
				await sqlService.ExecuteAsync(DELETE_BY_GLOBAL_ID, id);
			}
		}
		public async Task UpdateWorkoutNote(Workout wo)
		{
			if (wo == null) return;
			// One tick is used for the row and its shadow so both timestamps match; the note write
			// itself does not stamp.
			var nowTick = DateTime.UtcNow.Ticks;
			await sqlService.ExecuteAsync(UPDATE_NOTE, wo.WarmupNote, wo.GroupId);
			await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME, nowTick, wo.GroupId);
			await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT, nowTick, wo.GlobalId);
		}
	}
}
