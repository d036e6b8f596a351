/*
 * Reply to the workout history sync-down request: LastKey from SyncDownResponseV2 plus seven lists
 * that hold either TransportSyncStatus entries or full WorkoutHistory records.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutHistorySyncDownResponse : SyncDownResponseV2
    {
        public List<TransportSyncStatus> WorkoutHistoryA { get; set; } = new List<TransportSyncStatus>();
        /// <summary>
        /// B and E each pair a Server list of full records with a Client list of status entries.
        /// </summary>
        public List<WorkoutHistory> WorkoutHistoryBServer { get; set; } = new List<WorkoutHistory>();
        public List<TransportSyncStatus> WorkoutHistoryBClient { get; set; } = new List<TransportSyncStatus>();
        public List<WorkoutHistory> WorkoutHistoryC { get; set; } = new List<WorkoutHistory>();
        public List<TransportSyncStatus> WorkoutHistoryD { get; set; } = new List<TransportSyncStatus>();
        public List<WorkoutHistory> WorkoutHistoryEServer { get; set; } = new List<WorkoutHistory>();
        public List<TransportSyncStatus> WorkoutHistoryEClient { get; set; } = new List<TransportSyncStatus>();
    }
}
