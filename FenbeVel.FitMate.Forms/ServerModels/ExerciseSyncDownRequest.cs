/*
 * Payload for an exercise sync-down call: the window and LastKey from SyncDownRequestV2, plus
 * three TransportSyncStatus lists.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseSyncDownRequest : SyncDownRequestV2
    {
        /// <summary>
        /// Each list starts empty rather than null.
        /// </summary>
        public List<TransportSyncStatus> ExerciseSetOne { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> ExerciseSetThree { get; set; } = new List<TransportSyncStatus>();
        public List<TransportSyncStatus> ExerciseSetOneThree { get; set; } = new List<TransportSyncStatus>();
    }
}
