/*
 * Serves as a wearable bridge that does nothing on Android: the send methods ignore their
 * arguments, and both history queries return a new empty list, so callers never receive null.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class WearService : IWearService
    {
        public void SendCurrentWorkout(Workout wo, string token)
        {
        }

        public void SendAccessToken(string token)
        {
        }

        public List<WorkoutHistory> CheckNewWorkoutHistories()
        {
            return new List<WorkoutHistory>();
        }

        public List<WorkoutHistory> ComputeNewWorkoutHistoriesFromAppContext(Dictionary<string, object> appContext)
        {
            return new List<WorkoutHistory>();
        }
    }
}
