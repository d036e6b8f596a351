/*
 * Reads and writes workout history rows and their exercise histories through the inherited
 * sqlService, stamping LastModifiedUTC with UtcNow ticks when a history is saved, completed or
 * given a note. Those writes also stamp the matching ShadowWorkoutHistory row by GlobalId with the
 * same tick, and UpdateHistoryWithChildren does the same for each round's ShadowExerciseHistory
 * row, so main and shadow timestamps agree. Deletes remove a history and its ExerciseHistory rows
 * keyed by _HistoryId. Upgrade and GlobalId methods rewrite columns from supplied objects, and
 * CompleteWorkoutHistory closes an ongoing history by copying totals from its workout before
 * saving.
 */
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Repositories
{
	public class WorkoutHistoryRepository : ARepository, IWorkoutHistoryRepository
	{
		const string DELETE_EX_HISTORIES = "DELETE FROM ExerciseHistory WHERE _HistoryId = ?";
		/// <summary>
		/// The range is half-open: a row whose StartTime equals the upper bound is excluded, so
		/// consecutive ranges [a,b) and [b,c) never return the same row twice.
		/// </summary>
		const string SELECT_BY_START_TIME = "SELECT * FROM WorkoutHistory WHERE StartTime >= ? AND StartTime < ? ORDER BY StartTime ASC";
		const string GET_START_TIME_DESC = "SELECT * FROM WorkoutHistory ORDER BY StartTime DESC";
		const string UPGRADE_V1 = "UPDATE WorkoutHistory SET ColorCode = ?, GlobalId = ?, WorkoutGlobalId = ? WHERE HistoryId = ?";
		const string UPGRADE_V3 = "UPDATE WorkoutHistory SET LastModifiedUTC = ? WHERE HistoryId = ?";
		/// <summary>
		/// There is no WHERE clause, so this copies every row's warmup time into its warmup goal
		/// columns and gives all rows the same tick.
		/// </summary>
		const string UPGRADE_V4 = "UPDATE WorkoutHistory SET WarmupGoalHr=WarmupHr, WarmupGoalMin=WarmupMin, WarmupGoalSec=WarmupSec, LastModifiedUTC = ?";
		/// <summary>
		/// UpdateByGlobalId fills these placeholders by position, so a column added here needs an
		/// argument at the same place there, with GlobalId kept last for the WHERE.
		/// </summary>
		const string UPDATE_BY_GLOBAL_ID = "UPDATE WorkoutHistory SET StartTime =?, WorkoutName =?, NumOfExercises =?, THour =?, TMin1 =?, TMin2 =?, TSec1 =?, TSec2 =?, NumOfSets =?, TSetSec =?, NumOfRests =?, TRestSec =?, IsOngoing =?, WarmupHr =?, WarmupMin =?, WarmupSec =?, ColorCode =?, WorkoutGlobalId =?, ExerciseOrder = ?, LastModifiedUTC = ?, WarmupGoalHr = ?, WarmupGoalMin = ?, WarmupGoalSec = ?, WarmupGoalReached = ? WHERE GlobalId = ?";
		const string UPDATE_NOTE = "UPDATE WorkoutHistory SET WarmupNote = ? WHERE HistoryId = ?";
		const string UPDATE_LAST_MODIFIED_TIME = "UPDATE WorkoutHistory SET LastModifiedUTC = ? WHERE HistoryId = ?";
		const string UPDATE_HAS_STRAVA = "UPDATE WorkoutHistory SET HasStrava = ? WHERE HistoryId = ?";
		const string DELETE_BY_GLOBAL_ID = "DELETE FROM WorkoutHistory WHERE GlobalId = ?";

		const string UPDATE_SHADOW_EXERCISE_HISTORY = "UPDATE ShadowExerciseHistory SET LastModifiedUTC = ? WHERE GlobalId = ?";
		const string UPDATE_SHADOW_WORKOUT_HISTORY = "UPDATE ShadowWorkoutHistory SET LastModifiedUTC = ? WHERE GlobalId = ?";

		public async Task<List<WorkoutHistory>> GetWorkoutHistoriesOrderByStartTimeAsc(long minStartTimeInclusive, long maxStartTimeExclusive)
		{
			return await sqlService.QueryAsync<WorkoutHistory>(SELECT_BY_START_TIME, minStartTimeInclusive, maxStartTimeExclusive);
		}

		public async Task<List<WorkoutHistory>> GetWorkoutHistoriesFromWorkoutOrderByStartTimeDesc(string workoutGlobalId)
		{
			// Ongoing histories are left out, so only finished sessions of the given workout come
			// back, newest first.
			return await sqlService.QueryAsyncDescending<WorkoutHistory, long>(history => !history.IsOngoing && history.WorkoutGlobalId == workoutGlobalId, history => history.StartTime);
		}
		public async Task<WorkoutHistory> GetWorkoutHistoryOnly(int id)
		{
			return await sqlService.QueryAsync<WorkoutHistory>(id);
		}
		public async Task<WorkoutHistory> GetWorkoutHistoryWithChildren(int id)
		{
			return await sqlService.QueryWithChildrenAsync<WorkoutHistory>(id, true);
		}

		public async Task<List<WorkoutHistory>> GetWorkoutHistoriesWithoutChildrenOrderByStartTimeDesc()
		{
			return await sqlService.QueryAsync<WorkoutHistory>(GET_START_TIME_DESC);
		}
		public async Task<List<WorkoutHistory>> GetWorkoutHistoriesWithChildren()
		{
			return await sqlService.QueryWithChildrenAsync<WorkoutHistory>();
		}
		public async Task<List<WorkoutHistory>> GetWorkoutHistoriesWithChildrenByMinLastModified(long lastModified)
		{
			return await sqlService.QueryWithChildrenAsync<WorkoutHistory>(wh => wh.LastModifiedUTC >= lastModified);
		}

		public async Task InsertWorkoutHistory(WorkoutHistory wh)
		{
			await sqlService.InsertAsync(wh);
		}

		public async Task UpdateHistoryOnly(WorkoutHistory wh)
		{
			if (wh == null) return;
			// The tick is read once and reused so the row and its shadow row get an identical
			// timestamp.
			var nowTick = DateTime.UtcNow.Ticks;
			wh.LastModifiedUTC = nowTick;
			await sqlService.UpdateAsync(wh);
			// A history without a GlobalId has no shadow row to match, so that stamp is skipped.
			if (!string.IsNullOrWhiteSpace(wh.GlobalId))
			{
				await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT_HISTORY, nowTick, wh.GlobalId);
			}
		}

		public async Task UpdateHasStrava(WorkoutHistory wh)
		{
			if (wh == null) return;
			// Only the HasStrava flag is written; LastModifiedUTC and the shadow row stay as they
			// were.
			await sqlService.ExecuteAsync(UPDATE_HAS_STRAVA, wh.HasStrava, wh.HistoryId);
		}
		public async Task UpdateHistoryWithChildren(WorkoutHistory wh)
		{
			var nowTick = DateTime.UtcNow.Ticks;
			wh.LastModifiedUTC = nowTick;

			await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT_HISTORY, nowTick, wh.GlobalId);
			// The condition is false for a null list; each round's tick is set in memory before
			// UpdateWithChildrenAsync, so the saved children carry the value written to their
			// shadow rows.
			if (wh.Rounds?.Count > 0)
			{
				foreach (var item in wh.Rounds)
				{
					item.LastModifiedUTC = nowTick;
					await sqlService.ExecuteAsync(UPDATE_SHADOW_EXERCISE_HISTORY, nowTick, item.GlobalId);
				}
			}
			await sqlService.UpdateWithChildrenAsync(wh);
		}
		public async Task DeleteWorkout(int historyId)
		{
			await sqlService.DeleteAsync<WorkoutHistory>(historyId);
			await sqlService.ExecuteAsync(DELETE_EX_HISTORIES, historyId);
		}
		public async Task DeleteOldWorkout(long maxOnGoingStartTime)
		{
			await sqlService.ExecuteAsync("DELETE FROM Exercise WHERE _GroupId = 0 OR _GroupId IS NULL"); // to sanitize exercise
			// Exercise histories go first because this subquery finds them through WorkoutHistory
			// rows; swapping the two statements would leave orphaned ExerciseHistory rows. Only
			// ongoing histories started before the cutoff are removed, and finished ones of any
			// age stay.
			await sqlService.ExecuteAsync("DELETE FROM ExerciseHistory WHERE _HistoryId IN (SELECT HistoryId FROM WorkoutHistory WHERE IsOngoing = 1 AND StartTime < ?)", maxOnGoingStartTime);
			await sqlService.ExecuteAsync("DELETE FROM WorkoutHistory WHERE IsOngoing = 1 AND StartTime < ?", maxOnGoingStartTime);
		}
		public async Task UpgradeToV1(IEnumerable<WorkoutHistory> workoutHistories)
		{
			foreach (WorkoutHistory wo in workoutHistories)
			{
				await sqlService.ExecuteAsync(UPGRADE_V1, wo.ColorCode, wo.GlobalId, wo.WorkoutGlobalId, wo.HistoryId);
			}
		}
		public async Task UpgradeToV3(IEnumerable<WorkoutHistory> workoutHistories)
		{
			foreach (WorkoutHistory wh in workoutHistories)
			{
				await sqlService.ExecuteAsync(UPGRADE_V3, wh.LastModifiedUTC, wh.HistoryId);
			}
		}
		public async Task UpgradeToV4()
		{
			await sqlService.ExecuteAsync(UPGRADE_V4, DateTime.UtcNow.Ticks);
		}

		public async Task UpdateByGlobalId(IEnumerable<WorkoutHistory> workoutHistories)
		{
			// Rows are matched by GlobalId; an id with no local row updates nothing and no row is
			// inserted.
			foreach (WorkoutHistory wh in workoutHistories)
			{
				await sqlService.ExecuteAsync(UPDATE_BY_GLOBAL_ID, wh.StartTime, wh.WorkoutName, wh.NumOfExercises, wh.THour, wh.TMin1, wh.TMin2, wh.TSec1, wh.TSec2, wh.NumOfSets, wh.TSetSec, wh.NumOfRests, wh.TRestSec, wh.IsOngoing, wh.WarmupHr, wh.WarmupMin, wh.WarmupSec, wh.ColorCode, wh.WorkoutGlobalId, wh.ExerciseOrder, wh.LastModifiedUTC, wh.WarmupGoalHr, wh.WarmupGoalMin, wh.WarmupGoalSec, wh.WarmupGoalReached, wh.GlobalId);
			}
		}
		public async Task DeleteByGlobalId(IEnumerable<string> ids)
		{
			foreach (string id in ids)
			{
				await sqlService.ExecuteAsync(DELETE_BY_GLOBAL_ID, id);
			}
		}

		public async Task CompleteWorkoutHistory(Workout currentWorkout, WorkoutHistory woHistory, IStravaService stravaService)
		{
			if (currentWorkout != null && woHistory != null)
			{
				// Marking it finished makes the history visible to
				// GetWorkoutHistoriesFromWorkoutOrderByStartTimeDesc.
				woHistory.IsOngoing = false;
				woHistory.SetNumOfExercises(currentWorkout);
				woHistory.THour = currentWorkout.THour;
				woHistory.TMin1 = currentWorkout.TMin1;
				woHistory.TMin2 = currentWorkout.TMin2;
				woHistory.TSec1 = currentWorkout.TSec1;
				woHistory.TSec2 = currentWorkout.TSec2;
				// Only whether a Strava service was passed matters here; the history is sent as
				// the message sender before it is saved.
				if (stravaService != null)
				{
					MessagingCenter.Send(woHistory, "StravaCreate");
				}

				await UpdateHistoryOnly(woHistory);
			}
			else
			{
				// If either argument is null nothing is saved; values read from a null workout go
				// into the log as null.
				LogUtil.LogEvent("FailCommitWorkoutHistory",
					new Dictionary<string, string> {
						{ "WorkoutHistoryNull", (woHistory == null).ToString() },
						{ "WorkoutName", currentWorkout?.GroupName},
						{ "HasWarmup", currentWorkout?.HasWarmupTime.ToString() },
						{ "ExerciseCount", currentWorkout?.Exercises?.Count.ToString() },
						{ "SetCount",  currentWorkout?.NumOfWorkoutSets.ToString() } }, true);
			}
		}

		public async Task UpdateWorkoutHistoryNote(int id, string globalId, string note)
		{
			// Id 0 is treated as no stored history, so nothing is written.
			if (id == 0) return;
			var nowTick = DateTime.UtcNow.Ticks;
			// The note write does not stamp; the next two statements stamp the row and its shadow
			// with one shared tick.
			await sqlService.ExecuteAsync(UPDATE_NOTE, note, id);
			await sqlService.ExecuteAsync(UPDATE_LAST_MODIFIED_TIME, nowTick, id);
			await sqlService.ExecuteAsync(UPDATE_SHADOW_WORKOUT_HISTORY, nowTick, globalId);
		}
	}
}
