/*
 * Payload for a workout sync-down call: the window and LastKey from SyncDownRequestV2, plus three
 * TransportSyncStatus lists.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutSyncDownRequest : SyncDownRequestV2
    {
        /// <summary>
        /// Each list starts empty rather than null.
        /// </summary>
        public List<TransportSyncStatus> WorkoutSetOne { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> WorkoutSetThree { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> WorkoutSetOneThree { get; set; } = new List<TransportSyncStatus>();
    }
}
