/*
 * Workout shadow record, built empty or from a TransportSyncStatus passed to AShadow.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class ShadowWorkout : AShadow
    {
        public ShadowWorkout()
        {
        }

        public ShadowWorkout(TransportSyncStatus s) : base(s)
        {
        }
    }
}
