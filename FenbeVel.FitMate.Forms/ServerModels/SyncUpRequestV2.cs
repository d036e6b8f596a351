/*
 * Base for sync-up requests with an optional window; unlike the sync-down bases it is not
 * abstract.
 */
namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class SyncUpRequestV2
    {
        public long? StartUTCInclusive { get; set; }
        public long? EndUTCExclusive { get; set; }
    }
}
