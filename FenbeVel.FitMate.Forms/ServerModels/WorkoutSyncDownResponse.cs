/*
 * Reply to the workout sync-down request: LastKey from SyncDownResponseV2 plus seven lists that
 * hold either TransportSyncStatus entries or full Workout records.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutSyncDownResponse : SyncDownResponseV2
    {
        public List<TransportSyncStatus> WorkoutA { get; set; } = new List<TransportSyncStatus>();
        /// <summary>
        /// B and E are split into a Server list of full records and a Client list of status
        /// entries.
        /// </summary>
        public List<Workout> WorkoutBServer { get; set; } = new List<Workout>();
        public List<TransportSyncStatus> WorkoutBClient { get; set; } = new List<TransportSyncStatus>();
        public List<Workout> WorkoutC { get; set; } = new List<Workout>();
        public List<TransportSyncStatus> WorkoutD { get; set; } = new List<TransportSyncStatus>();
        public List<Workout> WorkoutEServer { get; set; } = new List<Workout>();
        public List<TransportSyncStatus> WorkoutEClient { get; set; } = new List<TransportSyncStatus>();
    }
}
