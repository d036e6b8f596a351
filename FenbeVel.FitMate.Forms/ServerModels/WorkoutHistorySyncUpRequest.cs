/*
 * Payload for pushing workout history up: the optional window from SyncUpRequestV2 plus three
 * lists of full WorkoutHistory records, each starting empty.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class WorkoutHistorySyncUpRequest : SyncUpRequestV2
    {
        public List<WorkoutHistory> WorkoutHistoryA { get; set; } = new List<WorkoutHistory>();
        public List<WorkoutHistory> WorkoutHistoryBClient { get; set; } = new List<WorkoutHistory>();
        public List<WorkoutHistory> WorkoutHistoryEClient { get; set; } = new List<WorkoutHistory>();
    }
}
