/*
 * Immutable record of the customer settings tied to one CustomerGroupId for a Mandant and ShopId,
 * such as CustomerTemplate, AccountType, PaymentCondition, PriceList and CurrencyCode. Every
 * property has a private setter and is set once in the constructor, so an instance never changes
 * after creation.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class CustomerGroupMapping
    {
        public short Mandant { get; private set; }
        public short ShopId { get; private set; }

        public int CustomerGroupId { get; private set; }
        public string CustomerTemplate { get; private set; }
        public short AccountType { get; private set; }
        public bool SummaryAccount { get; private set; }
        public string PaymentCondition { get; private set; }
        public string CustomerGroup { get; private set; }
        public bool PartialShipment { get; private set; }
        public int PriceList { get; private set; }
        public bool FeeFlag { get; private set; }
        public string CurrencyCode { get; private set; }

        /// <summary>
        /// The twelve parameters are assigned by position to the properties of the same name, so
        /// callers must pass them in exactly this order. Swapping two string arguments such as
        /// paymentCondition and customerGroup would still compile.
        /// </summary>
        public CustomerGroupMapping(short mandant, short shopId, int customerGroupId, string customerTemplate, short accountType, bool summaryAccount, string paymentCondition, string customerGroup, bool partialShipment, int priceList, bool feeFlag, string currencyCode)
        {
            Mandant = mandant;
            ShopId = shopId;

            CustomerGroupId = customerGroupId;
            CustomerTemplate = customerTemplate;
            AccountType = accountType;
            SummaryAccount = summaryAccount;
            PaymentCondition = paymentCondition;
            CustomerGroup = customerGroup;
            PartialShipment = partialShipment;
            PriceList = priceList;
            FeeFlag = feeFlag;
            CurrencyCode = currencyCode;
        }
    }
}
