/*
 * Payload for a workout history sync-down call: the window and LastKey from SyncDownRequestV2,
 * plus three TransportSyncStatus lists.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutHistorySyncDownRequest : SyncDownRequestV2
    {
        /// <summary>
        /// All three lists start empty rather than null.
        /// </summary>
        public List<TransportSyncStatus> WorkoutHistorySetOne { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> WorkoutHistorySetThree { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> WorkoutHistorySetOneThree { get; set; } = new List<TransportSyncStatus>();
    }
}
