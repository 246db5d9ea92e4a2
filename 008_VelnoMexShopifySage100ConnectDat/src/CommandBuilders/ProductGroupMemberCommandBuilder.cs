/*
 * Builds the SQL batch that removes one product group member, identified by group id and article
 * number. The variant-key deletes are appended first because they find their rows by joining
 * through the member row. If the member were deleted first, those joins would match nothing and
 * the key links would remain. Option values and then the member row are deleted next, and all
 * statements share the same two parameters.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public static class ProductGroupMemberCommandBuilder
{
    // Models whose primary-key tables link a member's variant to Shopify.
    private static readonly string[] VariantKeyModels = new[]
    {
        "ProductVariant",
        "InventoryItem"
    };

    /// <summary>
    /// Removes a member together with its option values and every variant-key link
    /// (SC_PrimaryKeys_* rows matching the member's AuspraegungId). Idempotent.
    /// </summary>
    public static SqlQueryBuilder BuildRemoveMember(Guid groupUId, string artikelnummer)
    {
        var queryBuilder = new SqlQueryBuilder();
        queryBuilder.Parameters.Add("GroupUId", groupUId);
        queryBuilder.Parameters.Add("Artikelnummer", artikelnummer);

        AppendVariantKeyCleanup(queryBuilder);

        queryBuilder
            .AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOptionValue] WHERE [GroupUId] = @GroupUId AND [Artikelnummer] = @Artikelnummer;")
            .AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupMember] WHERE [GroupUId] = @GroupUId AND [Artikelnummer] = @Artikelnummer;");

        return queryBuilder;
    }

    private static void AppendVariantKeyCleanup(SqlQueryBuilder queryBuilder)
    {
        foreach (var modelName in VariantKeyModels)
        {
            // Each listed model maps to its own primary-keys table, so the join-delete below is
            // emitted once per model, giving two statements here.
            var primaryKeysTable = TableNames.SyncTables.GetPrimaryKeysTableName(modelName);

            // The join matches on Mandant, ShopId, Artikelnummer and AuspraegungId. Only key rows
            // of this member's own variant are removed, and a key row for the same article with
            // another AuspraegungId stays.
            queryBuilder
                .AppendLine($"DELETE pk FROM [dbo].[{primaryKeysTable}] pk")
                .AppendLine("INNER JOIN [dbo].[SC_Config_ProductGroupMember] gm")
                .AppendLine("    ON gm.[Mandant] = pk.[Mandant]")
                .AppendLine("   AND gm.[ShopId] = pk.[ShopId]")
                .AppendLine("   AND gm.[Artikelnummer] = pk.[Artikelnummer]")
                .AppendLine("   AND gm.[AuspraegungId] = pk.[AuspraegungId]")
                .AppendLine("WHERE gm.[GroupUId] = @GroupUId AND gm.[Artikelnummer] = @Artikelnummer;");
        }
    }
}
