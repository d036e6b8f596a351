/*
 * Exercise shadow record, built empty or from a TransportSyncStatus passed to AShadow.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class ShadowExercise : AShadow
    {
        public ShadowExercise()
        {
        }

        public ShadowExercise(TransportSyncStatus s) : base(s)
        {
        }
    }
}
