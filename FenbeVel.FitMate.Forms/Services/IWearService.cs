using FenbeVel.FitMate.Forms.Models;
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.Services
{
    /**
     * Interface that provide communication to smart watch.
     */
    public interface IWearService
    {
        /**
         * Start the sending of Workout to smart watch if one running. Also it will send access token.
         */
        void SendCurrentWorkout(Workout wo, string token);

        /// <summary>
        /// Sends only the token, with no workout attached.
        /// </summary>
        void SendAccessToken(string token);

        List<WorkoutHistory> CheckNewWorkoutHistories();

        /// <summary>
        /// Works from an application context dictionary supplied by the caller, unlike
        /// CheckNewWorkoutHistories, which takes no input.
        /// </summary>
        List<WorkoutHistory> ComputeNewWorkoutHistoriesFromAppContext(System.Collections.Generic.Dictionary<string,object> appContext);
    }
}
