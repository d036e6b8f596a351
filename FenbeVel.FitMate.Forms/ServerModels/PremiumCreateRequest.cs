/*
 * Five-string payload used to create a premium record; every field, from ProductId to
 * TransactionId, is null until assigned.
 */
namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class PremiumCreateRequest
    {
        public string ProductId { get; set; }
        public string Receipt { get; set; }
        public string Platform { get; set; }
        public string BundleId { get; set; }
        public string TransactionId { get; set; }
    }
}
