/*
 * Holds the order that the connector passes to the ERP order service as plain settable data. An
 * OrderRequest gathers the customer and a separate parent customer, the billing and shipping
 * addresses, the lines, document discounts, vouchers, surcharges, shipping costs and translated
 * texts. Every part derived from Extensible also carries the extension dictionaries and metafield
 * maps. Translations.Get is the only logic here. None of the collection properties declared here
 * has an initialiser, so each stays null until the sender sets it.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;

namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order
{
    /// <summary>An order as the connector hands it to the order service of the ERP.</summary>
    public class OrderRequest : Extensible
    {
        /// <summary>
        /// The shop number is repeated on the order, its lines, its customer and its addresses, so
        /// each part carries it on its own.
        /// </summary>
        public short ShopId { get; set; }
        public string OrderId { get; set; }
        public string ReferenceNumber { get; set; }
        public string OrderNumber { get; set; }
        public string CurrencyCode { get; set; }
        public string Comment { get; set; }
        public string Locale { get; set; }
        public string DispatchTypeLabel { get; set; }
        public string PaymentCondition { get; set; }
        public string PaymentMethod { get; set; }
        /// <summary>
        /// Nullable, unlike the payment texts around it, so an order with no payment term can be
        /// told apart from a term id of 0.
        /// </summary>
        public int? PaymentTermId { get; set; }
        public string PaymentTransactionId { get; set; }
        public string PaymentData { get; set; }
        public DateTime OrderDate { get; set; }
        public CustomerRequest Customer { get; set; }
        public CustomerRequest ParentCustomer { get; set; }
        public OrderAddress BillingAddress { get; set; }
        public OrderAddress ShippingAddress { get; set; }
        /// <summary>
        /// Nullable: besides true and false it can stay unset, which a reader must handle apart
        /// from false.
        /// </summary>
        public bool? IsPickup { get; set; }
        public bool IsTaxFreeOrder { get; set; }
        public bool IsGrossPrice { get; set; }
        public OrderShippingCosts ShippingCosts { get; set; }
        /// <summary>
        /// A plain list, unlike the dedicated collection types used for the lines, discounts and
        /// vouchers.
        /// </summary>
        public List<OrderSurcharge> Surcharges { get; set; }
        public OrderPositions Positions { get; set; }
        public OrderDiscounts Discounts { get; set; }
        public OrderVouchers Vouchers { get; set; }
        public Translations Translations { get; set; }
    }

    /// <summary>One line of the order.</summary>
    public class OrderPosition : Extensible
    {
        public short ShopId { get; set; }
        public string PositionId { get; set; }
        public string ProductId { get; set; }
        public string VariantId { get; set; }
        public string Title { get; set; }
        public string Sku { get; set; }
        public string PaymentData { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// Kept beside UnitPrice so that a line carries its unit price both before and after
        /// discounting.
        /// </summary>
        public decimal UndiscountedUnitPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Nullable, so a line without a separate variant price has null here rather than 0.
        /// </summary>
        public decimal? VariantUnitPrice { get; set; }
        public bool IsGiftCard { get; set; }
    }

    public class OrderPositions : List<OrderPosition>
    {
    }

    /// <summary>The customer who placed the order.</summary>
    public class CustomerRequest : Extensible
    {
        public short ShopId { get; set; }
        public string CustomerId { get; set; }
        public int CustomerGroupId { get; set; }
        public string Email { get; set; }
        public string Locale { get; set; }
        public OrderAddress Address { get; set; }
        public bool IsGuest { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string VatNo { get; set; }
    }

    public class OrderAddress : Extensible
    {
        public short ShopId { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Addition { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string StateName { get; set; }
        public string StateCode { get; set; }
        public string PackstationNumber { get; set; }
        public string PostNumber { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string Fax { get; set; }
    }

    /// <summary>A discount on the whole document.</summary>
    public class OrderDiscount
    {
        public decimal Value { get; set; }
        public decimal Basis { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// A Guid, so a discount with no type set carries Guid.Empty.
        /// </summary>
        public Guid DiscountTypeUid { get; set; }
    }

    public class OrderDiscounts : List<OrderDiscount>
    {
    }

    /// <summary>A voucher or gift card redeemed on the order.</summary>
    public class OrderVoucher
    {
        public string Label { get; set; }
        public string VoucherCode { get; set; }
        public decimal Value { get; set; }
        public decimal Basis { get; set; }
        public bool IsMediumOfPayment { get; set; }
    }

    public class OrderVouchers : List<OrderVoucher>
    {
    }

    /// <summary>
    /// Adds only a numeric id to the amounts of SurchargeBase; OrderShippingCosts below adds
    /// nothing.
    /// </summary>
    public class OrderSurcharge : Base.SurchargeBase
    {
        public short SurchargeId { get; set; }
    }

    public class OrderShippingCosts : Base.SurchargeBase
    {
    }

    /// <summary>Texts translated into the order's language, by key.</summary>
    public class Translations : Dictionary<string, string>
    {
        /// <summary>
        /// Looks the key up and returns its text; a null key skips the lookup, because TryGetValue
        /// would throw on it. When nothing is found, the flag decides: Get("Shipping", true) with
        /// no entry returns "Shipping", with false it returns null, and a null key returns null
        /// either way.
        /// </summary>
        public string Get(string key, bool returnKeyIfNotFound)
        {
            if (key != null && TryGetValue(key, out var value))
            {
                return value;
            }

            return returnKeyIfNotFound ? key : null;
        }
    }

    /// <summary>
    /// A concrete dictionary type that fits the IDictionary&lt;string, string&gt; of
    /// Extensible.OrderMetafields, so an instance can be assigned there.
    /// </summary>
    public class OrderMetafields : Dictionary<string, string>
    {
    }

    public class CustomerMetafields : Dictionary<string, string>
    {
    }
}
