using System.Text.RegularExpressions;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using Microsoft.Data.SqlClient;
using LookupItem = VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config.LookupItem;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Implements <see cref="IErpLookupContext"/> over SQL Server. Fixed enum-like lookups are
/// answered from constants; ERP-backed lookups are resolved via stored procedures; dependent
/// lookups run a cascading query from the parent value; <c>SourceSql</c> lookups run the
/// validated SELECT.
/// </summary>
public sealed partial class ErpLookupContext : DataProvider, IErpLookupContext
{
    /// <summary>
    /// Fixed choices for the account type (debtor/creditor/other).
    /// </summary>
    private static readonly IReadOnlyList<LookupItem> AccountTypeItems =
    [
        new LookupItem("0", "Debitor (0)"),
        new LookupItem("1", "Kreditor (1)"),
        new LookupItem("2", "Sonstige (2)")
    ];

    /// <summary>
    /// Lookup keys answered without an ERP query: fixed, enum-like option sets.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<LookupItem>> FixedLookups =
        new Dictionary<string, IReadOnlyList<LookupItem>>(StringComparer.OrdinalIgnoreCase)
        {
            ["AccountType"] = AccountTypeItems,

            // Shopify measuredUnits
            ["MeasuredUnit"] = ShopifyMeasuredUnits.All
                .Select(unit => new LookupItem(unit, unit)).ToArray(),

            // Shopify metafield.type.name values (with name for display)
            ["MetafieldValueType"] = ShopifyMetafieldTypes.Supported
                .Select(type => new LookupItem(type.Key, type.Value)).ToArray(),

            ["MetafieldOwnerModel"] = [new LookupItem("Product", "Artikel (Product)")],

            ["AdditionalFieldTarget"] = AdditionalFieldTargets.All
                .Select(entry => new LookupItem(entry.Key, entry.Value)).ToArray(),
            ["AdditionalFieldSource"] = AdditionalFieldTargets.Sources
                .Select(entry => new LookupItem(entry.Key, entry.Value)).ToArray(),
            ["AdditionalFieldOnError"] = AdditionalFieldTargets.ErrorBehaviours
                .Select(entry => new LookupItem(entry.Key, entry.Value)).ToArray()
        };

    /// <summary>
    /// Lookup keys whose options depend on a parent value: ERP columns by the selected ERP
    /// table, the user field dropdown by the SageClass and ERP table of the selected target,
    /// and markets by sales channel. Keys without an entry here fall back to
    /// <see cref="GetLookupAsync"/>.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<string, short, SqlQueryBuilder>> DependentLookups =
        new Dictionary<string, Func<string, short, SqlQueryBuilder>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ErpSourceColumn"] = (parentValue, _) =>
                ErpLookupCommandBuilder.BuildSourceColumns(parentValue),
            ["AdditionalFieldUserField"] = (parentValue, _) =>
                ErpLookupCommandBuilder.BuildUserFieldLookup(
                    AdditionalFieldTargets.FindSageClass(parentValue),
                    AdditionalFieldTargets.FindErpTable(parentValue)),
            ["Market"] = (parentValue, mandant) =>
                short.TryParse(parentValue, out var channel)
                    ? ErpLookupCommandBuilder.BuildLookup(
                        ErpLookupDefinitions.Find("Market"), mandant, channel)
                    : null
        };

    /// <summary>
    /// Upper bound in seconds for raw-source lookup queries.
    /// </summary>
    private const int SourceQueryTimeoutSeconds = 5;

    /// <summary>
    /// Initializes a new instance of the <see cref="ErpLookupContext"/> class.
    /// </summary>
    public ErpLookupContext(IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
    {
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<LookupItem>> GetLookupAsync(string lookupKey, short mandant,
        CancellationToken cancellationToken)
    {
        if (FixedLookups.TryGetValue(lookupKey, out var fixedItems))
        {
            return fixedItems;
        }

        var definition = ErpLookupDefinitions.Find(lookupKey);
        if (definition == null)
        {
            return Array.Empty<LookupItem>();
        }

        // shop-scoped lookups need their parent value and are only served by GetDependentLookupAsync
        if (definition.IsShopScoped)
        {
            return Array.Empty<LookupItem>();
        }

        var builder = ErpLookupCommandBuilder.BuildLookup(definition, mandant);
        return await GetResultsAsync<LookupItem>(builder) ?? Array.Empty<LookupItem>();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<LookupItem>> GetDependentLookupAsync(string lookupKey,
        string parentValue, short mandant, CancellationToken cancellationToken)
    {
        if (!DependentLookups.TryGetValue(lookupKey, out var builderFactory))
        {
            return await GetLookupAsync(lookupKey, mandant, cancellationToken);
        }

        if (string.IsNullOrWhiteSpace(parentValue))
        {
            return Array.Empty<LookupItem>();
        }

        var builder = builderFactory(parentValue, mandant);
        if (builder == null)
        {
            return Array.Empty<LookupItem>();
        }

        return await GetResultsAsync<LookupItem>(builder) ?? Array.Empty<LookupItem>();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> GetUserFieldsAsync(string erpTableName,
        CancellationToken cancellationToken)
    {
        var builder = ErpLookupCommandBuilder.BuildUserFields(erpTableName);
        return await GetResultsAsync<string>(builder) ?? Array.Empty<string>();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<LookupItem>> GetSettingsSourceLookupAsync(string sourceSql,
        short mandant, CancellationToken cancellationToken)
    {
        if (!IsReadOnlySelect(sourceSql))
        {
            // null signals an unusable source query
            return null;
        }

        try
        {
            return await RunSourceQueryAsync(sourceSql.Trim().TrimEnd(';'), mandant, cancellationToken);
        }
        catch (SqlException)
        {
            // an unusable query (unknown table, denied access) soft-fails instead of throwing
            return null;
        }
    }

    /// <summary>
    /// Evaluates a validated, read-only source SELECT: the column named Wert carries the
    /// value, the column named Bezeichnung the label. Returns null when a row lacks either
    /// column.
    /// The query always runs inside a transaction rolled back at the end, regardless of the
    /// statement's own content.
    /// </summary>
    private async Task<IReadOnlyList<LookupItem>> RunSourceQueryAsync(string sourceSql,
        short mandant, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(DatabaseContext.DatabaseConnection.ConnectionString);
        await connection.OpenAsync(cancellationToken);

        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);
        try
        {
            var rows = await connection.QueryAsync(
                new CommandDefinition(
                    sourceSql,
                    new { Mandant = mandant },
                    transaction: transaction,
                    commandTimeout: SourceQueryTimeoutSeconds,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));

            var items = new List<LookupItem>();
            foreach (var row in rows.Cast<IDictionary<string, object>>())
            {
                if (!row.TryGetValue("Wert", out var value) ||
                    !row.TryGetValue("Bezeichnung", out var label))
                {
                    // missing columns → null
                    return null;
                }

                items.Add(new LookupItem(
                    Convert.ToString(value) ?? string.Empty,
                    Convert.ToString(label) ?? string.Empty));
            }

            return items;
        }
        finally
        {
            await transaction.RollbackAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Regex matching every write keyword with word boundaries and case-insensitively, so
    /// the check catches the keyword anywhere in the statement (statement-start heuristics,
    /// e.g. insert-select, bypass writes behind a preceding SELECT).
    /// </summary>
    [GeneratedRegex(@"\b(INSERT|UPDATE|DELETE|MERGE|DROP|ALTER|CREATE|TRUNCATE|EXEC|EXECUTE|GRANT|REVOKE)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex WriteKeywordRegex();

    /// <summary>
    /// Checks a raw source SELECT for read-only safety: no batch separators, no comments,
    /// and no write keyword anywhere in the statement. The query additionally runs with a
    /// short timeout inside a rolled-back transaction.
    /// </summary>
    private static bool IsReadOnlySelect(string sourceSql)
    {
        if (string.IsNullOrWhiteSpace(sourceSql))
        {
            return false;
        }

        var trimmed = sourceSql.Trim().TrimEnd(';');
        // comments could hide write keywords from the keyword check
        if (trimmed.Contains("--") || trimmed.Contains("/*") || trimmed.Contains(';'))
        {
            return false;
        }

        return !WriteKeywordRegex().IsMatch(trimmed);
    }
}
