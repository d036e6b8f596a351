/*
 * Payload for pushing exercise history up: the optional window from SyncUpRequestV2 plus three
 * lists of full ExerciseHistory records, each starting empty.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseHistorySyncUpRequest : SyncUpRequestV2
    {
        /// <summary>
        /// These names match lists in the sync-down response, which hold status entries rather than
        /// records.
        /// </summary>
        public List<ExerciseHistory> ExerciseHistoryA { get; set; } = new List<ExerciseHistory>();
        public List<ExerciseHistory> ExerciseHistoryBClient { get; set; } = new List<ExerciseHistory>();
        public List<ExerciseHistory> ExerciseHistoryEClient { get; set; } = new List<ExerciseHistory>();
    }
}
