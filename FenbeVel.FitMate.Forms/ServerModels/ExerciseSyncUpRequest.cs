/*
 * Payload for pushing exercises up: the optional window from SyncUpRequestV2 plus three lists of
 * full Exercise records, each starting empty.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class ExerciseSyncUpRequest : SyncUpRequestV2
    {
        public List<Exercise> ExerciseA { get; set; } = new List<Exercise>();
        public List<Exercise> ExerciseBClient { get; set; } = new List<Exercise>();
        public List<Exercise> ExerciseEClient { get; set; } = new List<Exercise>();
    }
}
