using SQLite;

namespace FenbeVel.FitMate.Forms.Models
{
    // the state of a row at its last sync with the server, keyed by its GlobalId
    public abstract class AShadow
    {
        protected AShadow()
        {
        }

        protected AShadow(TransportSyncStatus s)
        {
            GlobalId = s.G;
            LastModifiedUTC = s.L;
        }

        [PrimaryKey]
        public string GlobalId { get; set; }

        public long LastModifiedUTC { get; set; }

        /// <summary>
        /// the reverse of the TransportSyncStatus constructor, so G and L round-trip unchanged
        /// </summary>
        public TransportSyncStatus ToTransportObject() => new TransportSyncStatus { G = GlobalId, L = LastModifiedUTC };
    }
}
