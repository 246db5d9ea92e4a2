/*
 * Holds one payment-condition row for a tenant: a payment condition text or payment term id paired
 * with a Zahlungskond value and the IstStandard flag. All values are fixed by the constructor.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class PaymentConditionMapping
    {
        public PaymentConditionMapping(short mandant, short? shopId, string paymentCondition, int? paymentTermId, string zahlungskond, bool istStandard)
        {
            Mandant = mandant;
            ShopId = shopId;
            PaymentCondition = paymentCondition;
            PaymentTermId = paymentTermId;
            Zahlungskond = zahlungskond;
            IstStandard = istStandard;
        }

        public short Mandant { get; private set; }
        /// <summary>
        /// ShopId and PaymentTermId are nullable, so a row need not name a shop or a term id.
        /// Readers must check HasValue before using them.
        /// </summary>
        public short? ShopId { get; private set; }
        public string PaymentCondition { get; private set; }
        public int? PaymentTermId { get; private set; }
        public string Zahlungskond { get; private set; }
        public bool IstStandard { get; private set; }
    }
}
