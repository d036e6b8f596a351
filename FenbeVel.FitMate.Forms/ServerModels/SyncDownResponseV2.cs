/*
 * Abstract base giving each sync-down response a LastKey dictionary, null unless set.
 */
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public abstract class SyncDownResponseV2
    {
        public Dictionary<string, object> LastKey { get; set; }
    }
}
