/*
 * Supplies the dashboard's read-only figures. Three summary lists come straight from builder
 * queries, with null results turned into empty lists. Row counts cover every primary-keys table
 * implied by the configured model names. The expected names are derived first, and then each is
 * counted either exactly, one query per table, or from one approximate query. A permission error
 * on the approximate query falls back to exact counts.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public sealed partial class DashboardContext : DataProvider, IDashboardContext
{
    public DashboardContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<IReadOnlyList<ChangeRequestSummaryRow>> GetChangeRequestSummaryAsync(CancellationToken cancellationToken)
    {
        return await GetResultsAsync<ChangeRequestSummaryRow>(DashboardCommandBuilder.BuildChangeRequestSummary()) ?? [];
    }

    public async Task<IReadOnlyList<ProcessingErrorSummaryRow>> GetProcessingErrorSummaryAsync(CancellationToken cancellationToken)
    {
        return await GetResultsAsync<ProcessingErrorSummaryRow>(DashboardCommandBuilder.BuildProcessingErrorSummary()) ?? [];
    }

    public async Task<IReadOnlyList<ChangeTrackingStateRow>> GetChangeTrackingStateAsync(CancellationToken cancellationToken)
    {
        return await GetResultsAsync<ChangeTrackingStateRow>(DashboardCommandBuilder.BuildChangeTrackingState()) ?? [];
    }

    public async Task<IReadOnlyList<PrimaryKeyTableCountRow>> GetPrimaryKeyTableCountsAsync(
        bool exact,
        CancellationToken cancellationToken)
    {
        // The expected set is computed once, so both paths report the same tables, including ones
        // that don't exist yet.
        var expectedTables = await GetExpectedPrimaryKeyTablesAsync();
        if (exact)
        {
            return await GetExactCountsAsync(expectedTables);
        }

        try
        {
            return await GetApproximateCountsAsync(expectedTables);
        }
        catch (SqlException exception) when (SqlErrorNumbers.IsPermissionDenied(exception))
        {
            // Without permission for the approximate counts, fall back to exact per-table
            // counts rather than failing the whole dashboard load.
            return await GetExactCountsAsync(expectedTables);
        }
    }

    /// <summary>
    /// Model names are sanitized before the table name is derived. Duplicates are then removed
    /// case-insensitively, so "Order" and "order" yield one table, and the names are sorted for a
    /// stable display order.
    /// </summary>
    private async Task<IReadOnlyList<string>> GetExpectedPrimaryKeyTablesAsync()
    {
        var models = await GetResultsAsync<string>(DashboardCommandBuilder.BuildConfiguredModelNames()) ?? [];
        return models
            .Select(model => VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const.TableNames.SyncTables.GetPrimaryKeysTableName(SanitizeModelName(model)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private async Task<IReadOnlyList<PrimaryKeyTableCountRow>> GetApproximateCountsAsync(IReadOnlyList<string> expectedTables)
    {
        var existing = await GetResultsAsync<TableRowCount>(DashboardCommandBuilder.BuildApproximateRowCounts()) ?? [];
        // The dictionary is keyed case-insensitively, so names from the query match the derived
        // names regardless of case.
        var counts = existing.ToDictionary(
            row => row.TableName,
            row => row.RowCount,
            StringComparer.OrdinalIgnoreCase);

        // A table that is absent from the approximate result gets a RowCount of 0 and Exists
        // false. For example, an expected table "X" that is not in counts gives (X, 0, false,
        // true).
        return expectedTables.Select(table => new PrimaryKeyTableCountRow
        {
            TableName = table,
            RowCount = counts.GetValueOrDefault(table),
            Exists = counts.ContainsKey(table),
            IsApproximate = true
        }).ToArray();
    }

    private async Task<IReadOnlyList<PrimaryKeyTableCountRow>> GetExactCountsAsync(IReadOnlyList<string> expectedTables)
    {
        // Existing tables are fetched once, so a missing table is reported without issuing a count
        // query against it.
        var existingLookup = await GetResultsAsync<string>(DashboardCommandBuilder.BuildExistingPrimaryKeyTables()) ?? [];
        var existing = existingLookup.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var result = new List<PrimaryKeyTableCountRow>(expectedTables.Count);
        foreach (var table in expectedTables)
        {
            if (!existing.Contains(table))
            {
                result.Add(new PrimaryKeyTableCountRow
                {
                    TableName = table,
                    Exists = false,
                    IsApproximate = false
                });
                continue;
            }

            // This costs one round trip per existing table, which is why the exact path is opt-in
            // or used only as the fallback.
            var exact = await GetFirstResultAsync<long>(DashboardCommandBuilder.BuildExactRowCount(table));
            result.Add(new PrimaryKeyTableCountRow
            {
                TableName = table,
                RowCount = exact,
                Exists = true,
                IsApproximate = false
            });
        }

        return result;
    }

    /// <summary>
    /// Removes every character outside A–Z, a–z, 0–9 and underscore. For example, "Price List-2"
    /// becomes "PriceList2".
    /// </summary>
    private static string SanitizeModelName(string modelName)
    {
        return ModelNameRegex().Replace(modelName, string.Empty);
    }

    [GeneratedRegex("[^A-Za-z0-9_]", RegexOptions.CultureInvariant)]
    private static partial Regex ModelNameRegex();

    /// <summary>
    /// This is the row shape of the approximate-count query: a table name with its row count.
    /// </summary>
    private sealed record TableRowCount(string TableName, long RowCount);
}
