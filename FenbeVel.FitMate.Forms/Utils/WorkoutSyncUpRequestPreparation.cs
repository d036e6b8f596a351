using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.Utils
{
    // the GlobalIds that the server asked this device to send up: its A, BClient and EClient lists
    public class WorkoutSyncUpRequestPreparation
    {
        /// <summary>
        /// Each list starts empty, never null, so callers can add to it or read it without a check.
        /// </summary>
        public List<string> WorkoutA { get; set; } = new List<string>();
        public List<string> WorkoutBClient { get; set; } = new List<string>();
        public List<string> WorkoutEClient { get; set; } = new List<string>();
    }
}
