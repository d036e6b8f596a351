/*
 * A store product's name, description, id and price, given as display text, as a number and with
 * its currency code.
 */
namespace FenbeVel.BaseFormsLibrary.Models.Purchase
{
    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
        public string CurrencyCode { get; set; }
    }
}
