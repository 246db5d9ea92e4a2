/*
 * Extension methods on OrderRequest that translate keys and map a Shopify line item back to an
 * OfficeLine article number and characteristic id (AuspraegungId). Each query is parameterized and
 * filtered by the order's shop id and by the mandant of ServiceContext.Current, so a service
 * context must be active. Article resolution tries the variant id first, then the product id, and
 * logs an error and returns false when both fail. Once an article is known,
 * TryGetGroupDimensionText reads its option name and value pairs and joins them into one
 * multi-line text.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper
{
    public static class OrderRequestExtensions
    {
        /// <summary>
        /// Translates the given attribute name into a localized string.
        /// </summary>
        internal static string Translate(this OrderRequest request, string key, bool returnKeyIfNotFound = true)
        {
            // The null-conditional chain yields null for a null request or missing Translations.
            // For example, Translate("Gutscheine") with no translations returns "Gutscheine", or
            // null when returnKeyIfNotFound is false.
            string value = request?.Translations?.Get(key, returnKeyIfNotFound);

            if(value == null)
            {
                if(!returnKeyIfNotFound)
                    return null;

                value = key;
            }

            return value;
        }

        /// <summary>
        /// Tries to resolve the Shopify line item back to an OfficeLine article.
        /// </summary>
        public static bool TryGetArtikelnummerAuspraegungId(this OrderRequest order, OrderPosition position, out string artikelnummer, out int auspraegungId)
        {
            // Each helper resets the outputs itself, so on failure the caller sees an empty string
            // and 0.
            artikelnummer = string.Empty;
            auspraegungId = 0;

            // The variant id is the more specific key. The product id lookup runs only when the
            // variant id is empty or not mapped.
            if(TryResolveByVariantId(order, position, out artikelnummer, out auspraegungId))
                return true;

            if(TryResolveByProductId(order, position, out artikelnummer, out auspraegungId))
                return true;

            Logger.Error(
                "OrderProcessor",
                "TryGetArtikelnummerAuspraegungId",
                OrderHelper.CreateOrderMessage(order, $"Could not find Article for position '{position.PositionId}' (SKU '{position.Sku}'). VariantId: {(string.IsNullOrEmpty(position.VariantId) ? "<none>" : position.VariantId)}, ProductId: {position.ProductId}"));

            return false;
        }

        /// <summary>
        /// Loads the option names and values of the product group member for the given article and characteristic.
        /// Returns a newline separated string.
        /// </summary>
        public static bool TryGetGroupDimensionText(this OrderRequest order, string artikelnummer, int auspraegungId, out string dimensionText)
        {
            dimensionText = string.Empty;
            // Without an article number, the method returns false before any database access.
            if(string.IsNullOrEmpty(artikelnummer))
                return false;

            // Values are joined to their option by group and option position, and to the group
            // member row so that only this shop and mandant match. Rows whose name or value is
            // blank after trimming are excluded. Sorting by OptionPosition keeps the text in the
            // option order.
            const string selectMarkedDimensionValuesSql = @"
SELECT
    [o].[OptionName] AS [OptionName],
    [v].[OptionValue] AS [OptionValue]
FROM [SC_Config_ProductGroupOptionValue] AS [v] (NOLOCK)
INNER JOIN [SC_Config_ProductGroupOption] AS [o] (NOLOCK)
    ON [o].[GroupUId] = [v].[GroupUId]
    AND [o].[OptionPosition] = [v].[OptionPosition]
INNER JOIN [SC_Config_ProductGroupMember] AS [m] (NOLOCK)
    ON [m].[GroupUId] = [v].[GroupUId]
    AND [m].[Artikelnummer] = [v].[Artikelnummer]
    AND [m].[AuspraegungId] = [v].[AuspraegungId]
WHERE
    [v].[Artikelnummer] = @Artikelnummer
    AND [v].[AuspraegungId] = @AuspraegungId
    AND [m].[ShopId] = @ShopId
    AND [m].[Mandant] = @Mandant
    AND NULLIF(LTRIM(RTRIM([o].[OptionName])), '') IS NOT NULL
    AND NULLIF(LTRIM(RTRIM([v].[OptionValue])), '') IS NOT NULL
ORDER BY [v].[OptionPosition]";

            Mandant mandant = ServiceContext.Current.Mandant;
            var command = mandant.MainDevice.ConnectionAdoNet.CreateCommand(GenericCommandType.Text, selectMarkedDimensionValuesSql, false);
            command.AppendInParameter("Artikelnummer", typeof(string), artikelnummer);
            command.AppendInParameter("AuspraegungId", typeof(int), auspraegungId);
            command.AppendInParameter("ShopId", typeof(short), order.ShopId);
            command.AppendInParameter("Mandant", typeof(short), mandant.Id);

            var dimensionValues = new List<string>();
            using(var reader = command.ExecuteReader())
            {
                while(reader.Read())
                {
                    // Each row becomes one trimmed "Name: Value" entry, for example "Size: M".
                    dimensionValues.Add($"{reader.GetString("OptionName").Trim()}: {reader.GetString("OptionValue").Trim()}");
                }

                reader.Close();
            }

            // When no rows are found, the method returns false and dimensionText stays empty.
            if(dimensionValues.Count == 0)
                return false;

            // Entries are separated by Environment.NewLine, for example "Color: Red" and "Size: M"
            // become two lines.
            dimensionText = string.Join(System.Environment.NewLine, dimensionValues.ToArray());
            return true;
        }

        private static bool TryResolveByVariantId(OrderRequest order, OrderPosition position, out string artikelnummer, out int auspraegungId)
        {
            artikelnummer = string.Empty;
            auspraegungId = 0;

            // Position lines without a variant id skip straight to the product id fallback.
            if(string.IsNullOrEmpty(position.VariantId))
                return false;

            // Grouping keeps the smallest AuspraegungId per article. TOP 1 with ORDER BY
            // Artikelnummer picks the lowest article number when one variant id maps to several
            // articles.
            const string selectArticleByVariantIdSql = @"
SELECT TOP 1
    [KHKArtikel].[Artikelnummer] AS [Artikelnummer],
     MIN([pk].[AuspraegungId]) AS [AuspraegungId]
FROM [SC_PrimaryKeys_ProductVariant] AS [pk] (NOLOCK)
INNER JOIN [KHKArtikel] (NOLOCK)
    ON [pk].[Artikelnummer] = [KHKArtikel].[Artikelnummer]
    AND [pk].[Mandant] = [KHKArtikel].[Mandant]
WHERE
    [pk].[ShopifyId] = @VariantId
    AND [pk].[ShopId] = @ShopId
    AND [pk].[Mandant] = @Mandant
GROUP BY [KHKArtikel].[Artikelnummer]
ORDER BY [KHKArtikel].[Artikelnummer]";

            Mandant mandant = ServiceContext.Current.Mandant;
            var command = mandant.MainDevice.ConnectionAdoNet.CreateCommand(GenericCommandType.Text, selectArticleByVariantIdSql, false);
            command.AppendInParameter("VariantId", typeof(string), position.VariantId);
            command.AppendInParameter("ShopId", typeof(short), order.ShopId);
            command.AppendInParameter("Mandant", typeof(short), mandant.Id);

            using(var reader = command.ExecuteReader())
            {
                // When there is no row, the method returns false and the outputs stay empty and 0.
                if(!reader.Read())
                {
                    reader.Close();
                    return false;
                }

                artikelnummer = reader.GetString("Artikelnummer");
                auspraegungId = reader.GetInt32("AuspraegungId");
                reader.Close();
            }

            return true;
        }

        private static bool TryResolveByProductId(OrderRequest order, OrderPosition position, out string artikelnummer, out int auspraegungId)
        {
            artikelnummer = string.Empty;
            auspraegungId = 0;

            if(string.IsNullOrEmpty(position.ProductId))
                return false;

            // Only this constant view name is interpolated into the SQL. The id values still go in
            // as parameters.
            const string productKeysView = "SC_vwProductKeys";
            // This query has no grouping and may return several rows. Sorting by IsPrimary DESC
            // puts a primary mapping first, and only that first row is read.
            string selectArticleByProductIdSql = $@"
SELECT
    [KHKArtikel].[Artikelnummer] AS [Artikelnummer],
     [pk].[AuspraegungId] AS [AuspraegungId]
FROM [{productKeysView}] AS [pk] (NOLOCK)
INNER JOIN [KHKArtikel] (NOLOCK)
    ON [pk].[Artikelnummer] = [KHKArtikel].[Artikelnummer]
    AND [pk].[Mandant] = [KHKArtikel].[Mandant]
WHERE
    [pk].[ShopifyId] = @ProductId
    AND [pk].[ShopId] = @ShopId
    AND [pk].[Mandant] = @Mandant
ORDER BY [pk].[IsPrimary] DESC";

            // The mandant comes from the current service context rather than from a parameter,
            // just as in the other two queries.
            Mandant mandant = ServiceContext.Current.Mandant;
            var command = mandant.MainDevice.ConnectionAdoNet.CreateCommand(GenericCommandType.Text, selectArticleByProductIdSql, false);
            command.AppendInParameter("ProductId", typeof(string), position.ProductId);
            command.AppendInParameter("ShopId", typeof(short), order.ShopId);
            command.AppendInParameter("Mandant", typeof(short), mandant.Id);

            using(var reader = command.ExecuteReader())
            {
                if(!reader.Read())
                {
                    reader.Close();
                    return false;
                }

                artikelnummer = reader.GetString("Artikelnummer");
                auspraegungId = reader.GetInt32("AuspraegungId");
                reader.Close();
            }

            return true;
        }
    }
}
