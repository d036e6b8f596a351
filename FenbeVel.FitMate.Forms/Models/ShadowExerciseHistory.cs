/*
 * Exercise-history shadow record, built empty or from a TransportSyncStatus passed to AShadow.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class ShadowExerciseHistory : AShadow
    {
        public ShadowExerciseHistory()
        {
        }

        public ShadowExerciseHistory(TransportSyncStatus s) : base(s)
        {
        }
    }
}
