/*
 * Workout-history shadow record, built empty or from a TransportSyncStatus passed to AShadow.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class ShadowWorkoutHistory : AShadow
    {
        public ShadowWorkoutHistory()
        {
        }

        public ShadowWorkoutHistory(TransportSyncStatus s) : base(s)
        {
        }
    }
}
