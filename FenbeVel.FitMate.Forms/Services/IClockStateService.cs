/*
 * Contract for a shared clock holder. Callers read each digit field through a getter and advance
 * it one step through the matching Increment method, so the counting state lives in the
 * implementer and not in the caller. There are two digit groups, the plain one and the T-prefixed
 * one, and each has its own reset. The current workout and the temporary history records are held
 * alongside them.
 */
using System;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IClockStateService
    {
        Workout GetCurrentWorkout();
        /// <summary>
        /// Takes the workout and both history records in one call, so they are set together.
        /// </summary>
        void SetCurrentWorkout(Workout group, WorkoutHistory woHistory, ExerciseHistory exHistory);
        int GetHour();
        void IncrementHour();
        int GetMin1();
        void IncrementMin1();
        int GetMin2();
        void IncrementMin2();
        int GetSec1();
        void IncrementSec1();
        int GetSec2();
        void IncrementSec2();
        int GetTenth();
        void IncrementTenth();
        ProgressType GetProgress();
        bool GetIsRunning();
        void SetIsRunning(bool value);
        int GetTHour();
        void IncrementTHour();
        int GetTMin1();
        void IncrementTMin1();
        int GetTMin2();
        void IncrementTMin2();
        int GetTSec1();
        void IncrementTSec1();
        int GetTSec2();
        void IncrementTSec2();
        void ResetMainTime();
        void ResetTTime();

        double GetExerciseProgress();
        double GetProgressProgress();

        void ResetClock();

        void SetTempWorkoutHistory(WorkoutHistory wh);
        WorkoutHistory GetTempWorkoutHistory();

        void SetTempExerciseHistory(ExerciseHistory eh);
        ExerciseHistory GetTempExerciseHistory();

        String GetNotificationSummary();
    }
}
