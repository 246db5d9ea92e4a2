/*
 * Schema-qualified, bracket-quoted names of the dbo SC_Config_ tables that hold the connector's
 * configuration, in a form that fits wherever T-SQL text expects a table name. The class holds
 * only string constants, so nothing here checks that a table exists; a wrong name fails only when
 * the SQL runs. Several values also appear in TableNames.SyncTables and as
 * TableNames.ChangeTrackingDefinition.Shops, so a renamed table has to be changed in every copy to
 * keep both classes pointing at the same object.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const
{
    /// <summary>
    /// Being const, each value is embedded into every assembly that reads it, so a changed string
    /// takes effect there only after that assembly is rebuilt.
    /// </summary>
    public static class ConfigTableNames
    {
        public const string Settings = "[dbo].[SC_Config_Settings]";
        public const string Properties = "[dbo].[SC_Config_Properties]";
        public const string CustomerGroupMapping = "[dbo].[SC_Config_CustomerGroupMapping]";
        public const string TaxClassMapping = "[dbo].[SC_Config_TaxClassMapping]";
        public const string TaxationMapping = "[dbo].[SC_Config_TaxationMapping]";
        public const string CountryTaxationMapping = "[dbo].[SC_Config_CountryTaxationMapping]";
        public const string CountryOfOriginMapping = "[dbo].[SC_Config_CountryOfOriginMapping]";
        public const string UnitPriceMeasurementMapping = "[dbo].[SC_Config_UnitPriceMeasurementMapping]";
        public const string MetafieldMappings = "[dbo].[SC_Config_MetafieldMappings]";
        public const string SurchargeTypeMapping = "[dbo].[SC_Config_SurchargeTypeMapping]";
        public const string VoucherTypeMappings = "[dbo].[SC_Config_VoucherTypeMappings]";
        public const string PaymentConditionMapping = "[dbo].[SC_Config_PaymentConditionMapping]";
        public const string DispatchTypeMapping = "[dbo].[SC_Config_DispatchTypeMapping]";
        /// <summary>
        /// CarrierMapping and ShopifyCarrier are separate tables; LookupKeys also has a
        /// ShopifyCarrier member, but that one holds a bare word, not a table name.
        /// </summary>
        public const string CarrierMapping = "[dbo].[SC_Config_CarrierMapping]";
        public const string ShopifyCarrier = "[dbo].[SC_Config_ShopifyCarrier]";
        public const string OrderTypeMapping = "[dbo].[SC_Config_OrderTypeMapping]";
        public const string LocaleMappings = "[dbo].[SC_Config_LocaleMappings]";
        public const string OrderTranslations = "[dbo].[SC_Config_OrderTranslations]";
        public const string MediumOfPaymentGatewayMapping = "[dbo].[SC_Config_MediumOfPaymentGatewayMapping]";
        public const string OrderAdditionalFieldMapping = "[dbo].[SC_Config_OrderAdditionalFieldMapping]";
        public const string ObjectOperations = "[dbo].[SC_Config_ObjectOperations]";
        public const string ShopObjectApprovalMappings = "[dbo].[SC_Config_ShopObjectApprovalMappings]";
        public const string SingleSourceMappings = "[dbo].[SC_Config_SingleSourceMappings]";
        public const string ShopObjectRelations = "[dbo].[SC_Config_ShopObjectRelations]";
        public const string PrimaryKeyDefinitions = "[dbo].[SC_Config_PrimaryKeyDefinitions]";
        public const string Shops = "[dbo].[SC_Config_Shops]";
        public const string WebUsers = "[dbo].[SC_Config_WebUsers]";
        public const string Market = "[dbo].[SC_Config_Market]";
        public const string Catalog = "[dbo].[SC_Config_Catalog]";
        public const string CatalogPriceList = "[dbo].[SC_Config_CatalogPriceList]";
        public const string CatalogDiscountList = "[dbo].[SC_Config_CatalogDiscountList]";
        public const string PriceCalculationMapping = "[dbo].[SC_Config_PriceCalculationMapping]";
    }
}
