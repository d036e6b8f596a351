/*
 * Reply to the exercise sync-down request: LastKey from SyncDownResponseV2 plus seven lists that
 * hold either TransportSyncStatus entries or full Exercise records.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseSyncDownResponse : SyncDownResponseV2
    {
        public List<TransportSyncStatus> ExerciseA { get; set; } = new List<TransportSyncStatus>();
        /// <summary>
        /// B and E are split into a Server list of full records and a Client list of status
        /// entries.
        /// </summary>
        public List<Exercise> ExerciseBServer { get; set; } = new List<Exercise>();
        public List<TransportSyncStatus> ExerciseBClient { get; set; } = new List<TransportSyncStatus>();
        public List<Exercise> ExerciseC { get; set; } = new List<Exercise>();
        public List<TransportSyncStatus> ExerciseD { get; set; } = new List<TransportSyncStatus>();
        public List<Exercise> ExerciseEServer { get; set; } = new List<Exercise>();
        public List<TransportSyncStatus> ExerciseEClient { get; set; } = new List<TransportSyncStatus>();
    }
}
