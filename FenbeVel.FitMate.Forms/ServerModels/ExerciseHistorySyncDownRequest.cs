/*
 * Payload for a sync-down call on exercise history: the window and LastKey inherited from
 * SyncDownRequestV2, plus three lists of TransportSyncStatus entries.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseHistorySyncDownRequest : SyncDownRequestV2
    {
        /// <summary>
        /// All three lists start empty rather than null.
        /// </summary>
        public List<TransportSyncStatus> ExerciseHistorySetOne { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> ExerciseHistorySetThree { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> ExerciseHistorySetOneThree { get; set; } = new List<TransportSyncStatus>();
    }
}
