using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.Utils
{
    // the GlobalIds that the server asked this device to send up: its A, BClient and EClient lists
    public class ExerciseSyncUpRequestPreparation
    {
        /// <summary>
        /// The lists start empty, so the sync code can add to them and test Count without null
        /// checks.
        /// </summary>
        public List<string> ExerciseA { get; set; } = new List<string>();
        public List<string> ExerciseBClient { get; set; } = new List<string>();
        public List<string> ExerciseEClient { get; set; } = new List<string>();
    }
}
