/*
 * Short-named pair of identifier and timestamp, as built by the ToTransportObject methods of
 * Workout and WorkoutHistory.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class TransportSyncStatus
    {
        // GlobalId
        public string G { get; set; }

        // LastModifiedUTC ticks
        public long L { get; set; }
    }
}
