/*
 * Finds the ERP primary keys of articles whose variant options changed within a change-tracking
 * window, using SQL Server CHANGETABLE over the option table. The inherited GetErpPrimaryKeyAsync
 * supplies the Product key definition, the query lambda builds SQL from it, and BuildSelectList
 * turns each key column into a select expression. A key column it cannot derive from an option
 * change throws, so no key that resolves to nothing is produced.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class VariantOptionContext(
    IDatabaseContext databaseContext,
    IPrimaryKeyManager primaryKeyManager,
    IQueryBuilderFactory queryBuilderFactory) :
    DataContext(databaseContext, primaryKeyManager, queryBuilderFactory),
    IVariantOptionContext
{
    private const string TargetModelName = "Product";

    public async Task<ErpPrimaryKey[]> GetArticlesForChangedOptionsAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion) =>
        await GetErpPrimaryKeyAsync(definition =>
        {
            var builder = QueryBuilderFactory.GetSqlBuilder();
            // CHANGETABLE returns changes made after LastSyncVersion and the WHERE caps them at
            // TargetSyncVersion. Each change row is joined to its option, to the article variants
            // using that option, then to the article of the same variant. DISTINCT is needed
            // because several changed options can lead to one article.
            builder.SelectDistinct(BuildSelectList(definition.PrimaryKeyColumnsOfficeLine))
               .From("CHANGETABLE(CHANGES KHKVariantenAuspraegungen, @LastSyncVersion) AS CT", false)
               .AppendLine("INNER JOIN KHKVariantenAuspraegungen VA (NOLOCK)")
                 .AppendLine("ON VA.Mandant = CT.Mandant")
                 .AppendLine("AND VA.AuspraegungID = CT.AuspraegungID")
               .AppendLine("INNER JOIN KHKArtikelVarianten AV (NOLOCK)")
                 .AppendLine("ON AV.Mandant = VA.Mandant")
                 .AppendLine("AND AV.AuspraegungID = VA.AuspraegungID")
               .AppendLine("INNER JOIN KHKArtikel A (NOLOCK)")
                 .AppendLine("ON A.Artikelnummer = AV.Artikelnummer")
                 .AppendLine("AND A.Mandant = AV.Mandant")
                 .AppendLine("AND A.Variante = VA.Variante")
               .AppendLine("WHERE CT.SYS_CHANGE_VERSION <= @TargetSyncVersion");

            // The current version becomes the upper bound and the latest version the CHANGETABLE
            // start, for example 120 and 100 select changes with versions 101 through 120.
            builder.Parameters.Add("TargetSyncVersion", currentChangeTrackingVersion);
            builder.Parameters.Add("LastSyncVersion", latestChangeTrackingVersion);
            return builder;
        }, TargetModelName) ?? [];

    internal static string BuildSelectList(IReadOnlyList<string> productKeyColumns)
    {
        // Without key columns the SELECT list would be empty, so this case stops with an error
        // before any query runs.
        if (productKeyColumns.Count == 0)
        {
            throw new InvalidOperationException($"The primary key definition of '{TargetModelName}' has no OfficeLine columns - a variant option change cannot be escalated to an article.");
        }

        // Column names are matched case-insensitively but aliased with their original spelling, so
        // ["Mandant","Artikelnummer"] gives "A.Mandant AS Mandant, A.Artikelnummer AS
        // Artikelnummer". AuspraegungID is always selected as 0, so the key names the article
        // itself rather than one option.
        var columns = productKeyColumns.Select(column => column.ToLowerInvariant() switch
        {
            "artikelnummer" => $"A.Artikelnummer AS {column}",
            "mandant" => $"A.Mandant AS {column}",
            "auspraegungid" => $"0 AS {column}",
            _ => throw new InvalidOperationException(
                $"The '{TargetModelName}' key column '{column}' cannot be resolved from a variant option change. Extend the escalation instead of letting it write a change request that resolves to nothing.")
        });

        return string.Join(", ", columns);
    }
}
