/*
 * Payload for pushing workouts up: the optional window from SyncUpRequestV2 plus three lists of
 * full Workout records, each starting empty.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutSyncUpRequest : SyncUpRequestV2
    {
        public List<Workout> WorkoutA { get; set; } = new List<Workout>();
        public List<Workout> WorkoutBClient { get; set; } = new List<Workout>();
        public List<Workout> WorkoutEClient { get; set; } = new List<Workout>();
    }
}
