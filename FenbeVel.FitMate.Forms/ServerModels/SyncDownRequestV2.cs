/*
 * Abstract base for sync-down requests: an optional window as nullable longs and a LastKey
 * dictionary.
 */
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public abstract class SyncDownRequestV2
    {
        public long? StartUTCInclusive { get; set; }
        public long? EndUTCExclusive { get; set; }
        /// <summary>
        /// Same type as SyncDownResponseV2.LastKey, so a returned key can be passed back unchanged.
        /// </summary>
        public Dictionary<string, object> LastKey { get; set; }
    }
}
