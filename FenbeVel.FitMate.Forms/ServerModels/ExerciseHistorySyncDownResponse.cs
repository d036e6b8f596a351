/*
 * Reply to the exercise history sync-down request, carrying LastKey from SyncDownResponseV2 and
 * seven lists that hold either TransportSyncStatus entries or full ExerciseHistory records.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseHistorySyncDownResponse : SyncDownResponseV2
    {
        public List<TransportSyncStatus> ExerciseHistoryA { get; set; } = new List<TransportSyncStatus>();
        /// <summary>
        /// B and E each come as a pair: a Server list of full records and a Client list of status
        /// entries only.
        /// </summary>
        public List<ExerciseHistory> ExerciseHistoryBServer { get; set; } = new List<ExerciseHistory>();
        public List<TransportSyncStatus> ExerciseHistoryBClient { get; set; } = new List<TransportSyncStatus>();
        public List<ExerciseHistory> ExerciseHistoryC { get; set; } = new List<ExerciseHistory>();
        public List<TransportSyncStatus> ExerciseHistoryD { get; set; } = new List<TransportSyncStatus>();
        public List<ExerciseHistory> ExerciseHistoryEServer { get; set; } = new List<ExerciseHistory>();
        public List<TransportSyncStatus> ExerciseHistoryEClient { get; set; } = new List<TransportSyncStatus>();
    }
}
