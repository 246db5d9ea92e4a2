/*
 * String keys naming the kinds of lookup list the configuration can ask for: ERP reference data,
 * tenant and model choices, shop-side objects, metafield settings, ERP source tables and columns,
 * and additional-field options. Each value equals its member name, so nameof on a member yields
 * the same string as the constant.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const
{
    public static class LookupKeys
    {
        /// <summary>
        /// The keys from CustomerGroup through DocumentType cover ERP reference data such as
        /// customer groups, countries, dispatch, delivery and payment terms, tax, price and
        /// discount lists, and currencies.
        /// </summary>
        public const string CustomerGroup = "CustomerGroup";
        public const string Language = "Language";
        public const string Country = "Country";
        public const string DispatchType = "DispatchType";
        public const string DeliveryTerm = "DeliveryTerm";
        public const string TaxClass = "TaxClass";
        public const string TaxationType = "TaxationType";
        public const string Surcharge = "Surcharge";
        public const string PaymentTerm = "PaymentTerm";
        public const string PriceList = "PriceList";
        public const string DiscountList = "DiscountList";
        public const string Currency = "Currency";
        public const string DocumentType = "DocumentType";
        public const string Mandant = "Mandant";
        public const string ModelName = "ModelName";
        public const string AccountType = "AccountType";
        /// <summary>
        /// Market, Catalog, Shop and ShopifyCarrier reuse words that ConfigTableNames uses for
        /// tables, but these values are bare keys, not table names.
        /// </summary>
        public const string Market = "Market";
        public const string Catalog = "Catalog";
        public const string Shop = "Shop";
        public const string ShopifyCarrier = "ShopifyCarrier";
        /// <summary>
        /// Like every key here, these are plain words with no schema or brackets, unlike the
        /// table-name constants.
        /// </summary>
        public const string MeasuredUnit = "MeasuredUnit";
        public const string MetafieldValueType = "MetafieldValueType";
        public const string MetafieldOwnerModel = "MetafieldOwnerModel";
        public const string ErpSourceTable = "ErpSourceTable";
        public const string ErpSourceColumn = "ErpSourceColumn";
        public const string AdditionalFieldTarget = "AdditionalFieldTarget";
        public const string AdditionalFieldSource = "AdditionalFieldSource";
        public const string AdditionalFieldOnError = "AdditionalFieldOnError";
        public const string AdditionalFieldUserField = "AdditionalFieldUserField";
    }
}
