/*
 * Names of the SQL objects the connector works with, grouped by role: sync configuration and keys,
 * change tracking and update queues, tables of the ERP database, SQL Server change-tracking
 * catalog views and a precalculated image table. Most are bracketed, schema-qualified constants;
 * SyncTables also keeps bare names, and these are what its RequiredTableNames and
 * RequiredViewNames arrays list. Helper methods build per-model names for primary key tables and
 * data views, and convert view names between the standard SC_vwData_ and custom SC_Custom_vwData_
 * forms.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

public static class TableNames
{
    public static class SyncTables
    {
        public const string TableObjectOperations = "[dbo].[SC_Config_ObjectOperations]";
        public const string TableApprovalMappings = "[dbo].[SC_Config_ShopObjectApprovalMappings]";
        public const string TableObjectRelations = "[dbo].[SC_Config_ShopObjectRelations]";
        public const string SingleSourceMappings = "[dbo].[SC_Config_SingleSourceMappings]";
        public const string ObjectProperties = "[dbo].[SC_Config_Properties]";
        public const string PrimaryKeyDefinitions = "[dbo].[SC_Config_PrimaryKeyDefinitions]";

        public const string Markets = "[dbo].[SC_Config_Market]";
        public const string Catalogs = "[dbo].[SC_Config_Catalog]";
        public const string ArticleCatalog = "[dbo].[SC_Config_ArticleCatalog]";
        public const string CatalogPriceListConfig = "[dbo].[SC_Config_CatalogPriceList]";
        public const string ArticleCatalogPushState = "[dbo].[SC_ArticleCatalogPushState]";
        public const string ArticleReleaseView = "[dbo].[SC_vwArticleRelease]";

        // `ProductKeysViewName` is the bare name; `ProductKeysView` is the schema-qualified form
        // (`[dbo].[SC_vwProductKeys]`).
        public const string ProductKeysViewName = "SC_vwProductKeys";
        public const string ProductKeysView = "[dbo].[SC_vwProductKeys]";

        // Variant-grouping tables.
        public const string ProductGroupName = "SC_Config_ProductGroup";
        public const string ProductGroupMemberName = "SC_Config_ProductGroupMember";
        public const string ProductGroupOptionName = "SC_Config_ProductGroupOption";
        public const string ProductGroupOptionValueName = "SC_Config_ProductGroupOptionValue";
        public const string ProductGroup = "[dbo].[SC_Config_ProductGroup]";
        public const string ProductGroupMember = "[dbo].[SC_Config_ProductGroupMember]";
        public const string ProductGroupOption = "[dbo].[SC_Config_ProductGroupOption]";
        public const string ProductGroupOptionValue = "[dbo].[SC_Config_ProductGroupOptionValue]";
        /// <summary>
        /// ProductGroupKeysName and ProductKeysName are the same strings GetPrimaryKeysTableName
        /// returns for the models ProductGroup and Product.
        /// </summary>
        public const string ProductGroupKeysName = "SC_PrimaryKeys_ProductGroup";
        public const string ProductGroupKeys = "[dbo].[SC_PrimaryKeys_ProductGroup]";
        public const string ProductKeysName = "SC_PrimaryKeys_Product";
        public const string ProductKeys = "[dbo].[SC_PrimaryKeys_Product]";

        // Model-specific sync tables (`SC_PrimaryKeys_<Model>`, one per synchronized model).
        private const string TablePrimaryKeysTemplate = "SC_PrimaryKeys_{0}";

        /// <summary>
        /// Returns the bare table name, without schema or brackets, by filling the model name into
        /// the template: Customer gives SC_PrimaryKeys_Customer, and a null model name is formatted
        /// as empty, giving just SC_PrimaryKeys_.
        /// </summary>
        public static string GetPrimaryKeysTableName(string modelName) => string.Format(TablePrimaryKeysTemplate, modelName);

        // `SC_vwData_<Model>` is the standard data view; `SC_Custom_vwData_<Model>` its custom counterpart.
        private const string ViewNameTemplate = "SC_vwData_{0}";
        private const string StandardViewPrefix = "SC_vwData_";
        private const string CustomViewPrefix = "SC_Custom_vwData_";

        /// <summary>
        /// Both builders return bare names: Order gives SC_vwData_Order here and
        /// SC_Custom_vwData_Order from GetCustomViewName.
        /// </summary>
        public static string GetViewName(string modelName) => string.Format(ViewNameTemplate, modelName);

        public static string GetCustomViewName(string modelName) => CustomViewPrefix + modelName;

        /// <summary>
        /// Swaps the prefix when the name starts with SC_vwData_ in any casing, so sc_vwdata_Order
        /// becomes SC_Custom_vwData_Order; any other name, including a custom name or a bracketed
        /// [dbo].[...] form, comes back unchanged, and a null name throws.
        /// </summary>
        public static string ToCustomViewName(string standardViewName) =>
            standardViewName.StartsWith(StandardViewPrefix, StringComparison.OrdinalIgnoreCase)
                ? CustomViewPrefix + standardViewName[StandardViewPrefix.Length..]
                : standardViewName;

        /// <summary>
        /// Inverse of ToCustomViewName: SC_Custom_vwData_Order becomes SC_vwData_Order, and a name
        /// without the custom prefix is returned as given, so applying the same conversion twice
        /// changes nothing more.
        /// </summary>
        public static string ToStandardViewName(string customViewName) =>
            customViewName.StartsWith(CustomViewPrefix, StringComparison.OrdinalIgnoreCase)
                ? StandardViewPrefix + customViewName[CustomViewPrefix.Length..]
                : customViewName;

        public static readonly string[] RequiredTableNames =
        [
            ProductGroupName,
            ProductGroupMemberName,
            ProductGroupOptionName,
            ProductGroupOptionValueName
        ];

        public static readonly string[] RequiredViewNames =
        [
            ProductKeysViewName
        ];

        // Matches every custom view (`SC_Custom_vwData_%`).
        public const string CustomViewNamePattern = CustomViewPrefix + "%";
    }

    /// <summary>
    /// Objects for change tracking, change requests, processing errors and the update queues;
    /// Prefix is the SC_ start these names share, and Shops repeats ConfigTableNames.Shops.
    /// </summary>
    public static class ChangeTrackingDefinition
    {
        public const string Prefix = "SC_";

        public const string TableChangeTracking = "[dbo].[SC_ChangeTracking]";
        public const string TableChangeRequests = "[dbo].[SC_ChangeRequests]";
        public const string TableChangeTrackingDefinition = "[dbo].[SC_ChangeTrackingDefinition]";
        public const string ProcessingErrors = "[dbo].[SC_ProcessingErrors]";
        public const string Shops = "[dbo].[SC_Config_Shops]";

        public const string PriceUpdateQueue = "[dbo].[SC_ArticlePriceUpdateQueue]";
        public const string DiscountUpdateQueue = "[dbo].[SC_ArticleDiscountUpdateQueue]";
        public const string ArticleDiscounts = "[dbo].[SC_ArticleDiscounts]";

        public const string ImageUpdateQueue = "[dbo].[SC_ArticleImageUpdateQueue]";
        public const string OrderStatusQueue = "[dbo].[SC_Queue_OrderStatusUpdates]";
        public const string OrderImportErrors = "[dbo].[SC_OrderImportErrors]";

        /// <summary>
        /// A # name is a local temporary table, visible only to the session that creates it, so it
        /// must be created and used on the same connection.
        /// </summary>
        public const string TempTablePendingOperations = "#PendingOperations";
    }

    /// <summary>
    /// Names are given per use, not per table, so Fulfillment, OrderPartialCancellation and
    /// OrderReturn all point at the same table.
    /// </summary>
    public static class ErpTables
    {
        public const string ArticlesPrices = "[dbo].[KHKPreislistenArtikel]";
        public const string ArticlesDiscounts = "[dbo].[KHKRabattlistenArtikel]";

        public const string ArticleImages = "[dbo].[KHKSammelmappen]";
        public const string Fulfillment = "[dbo].[KHKVKVorgaengePositionen]";

        public const string OrderCancellation = "[dbo].[KHKVKVorgaenge]";
        public const string OrderPartialCancellation = "[dbo].[KHKVKVorgaengePositionen]";
        public const string OrderReturn = "[dbo].[KHKVKVorgaengePositionen]";
        public const string OrderCredit = "[dbo].[KHKVKBelegePositionen]";
    }

    /// <summary>
    /// SQL Server catalog views in the sys schema listing the databases and tables that have change
    /// tracking enabled.
    /// </summary>
    public static class SysTables
    {
        public const string ChangeTrackingDatabases = "[sys].[change_tracking_databases]";
        public const string ChangeTrackingTables = "[sys].[change_tracking_tables]";
    }

    public static class PreCalculated
    {
        public const string ArticlesImages = "[dbo].[SC_PreCalc_ArticleImages]";
    }
}
