/*
 * Bundles three integer amounts for warmup seconds, set count and exercise seconds.
 */
namespace FenbeVel.FitMate.Forms.Utils
{
    public class EstTotalTimeMessage
    {
        public int AddWarmupSec { get; set; }
        public int AddNumOfSets { get; set; }
        public int AddExerciseSec { get; set; }
    }
}
