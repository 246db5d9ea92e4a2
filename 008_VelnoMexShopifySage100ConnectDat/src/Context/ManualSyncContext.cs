/*
 * Queues manual sync work and reports backlogs by composing SQL from ManualSyncCommandBuilder and
 * running it through the inherited query helpers. A model run is written as one row, and if that
 * row is not applied, one follow-up query of the processing state explains why. A single-record
 * resync runs a fixed chain before inserting: resolve the key definition, check the view exists,
 * check the record exists, then check it is not already queued. The order status requeue reuses
 * the backlog probe to recount before writing. Multi-row writes open their own connection and
 * transaction from the shared connection string.
 */
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Reads and single-row writes go through the ConfigWriteContext helpers; only the multi-row
/// inserts and requeues use the private transactional executor below.
/// </summary>
public sealed class ManualSyncContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
    : ConfigWriteContext(databaseContext, queryBuilderFactory), IManualSyncContext
{
    /// <summary>
    /// Upper bound for key columns. A definition that normalises to 11 columns, or to none, is
    /// dropped from the key definitions.
    /// </summary>
    private const int ErpColumnCount = 10;

    public async Task<IReadOnlyList<ManualSyncTargetRow>> GetTargetsAsync(CancellationToken cancellationToken)
    {
        var builder = ManualSyncCommandBuilder.BuildTargets();
        // A null query result becomes an empty list, so callers never have to test for null.
        return (await GetResultsAsync<ManualSyncTargetRow>(builder)) ?? Array.Empty<ManualSyncTargetRow>();
    }

    public async Task<ManualSyncResult> RequestModelRunAsync(string modelName, ManualRunKind kind,
        string requestedBy, CancellationToken cancellationToken)
    {
        // The description embeds the requester and the local time at the moment of the request,
        // and is stored with the run row.
        var description = BuildDescription(kind, requestedBy);
        var builder = ManualSyncCommandBuilder.BuildModelRun(modelName, kind, description);

        // Success means exactly one run row was written, hence Scheduled(1); SqlError carries the raw
        // error, with null turned into an empty string.
        var outcome = await ExecuteSingleRowAsync(builder, cancellationToken);

        if (outcome.Outcome == VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config.ConfigWriteOutcome.Success)
        {
            return ManualSyncResult.Scheduled(1);
        }

        if (outcome.Outcome == VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config.ConfigWriteOutcome.SqlError)
        {
            return ManualSyncResult.Failed(outcome.RawError ?? string.Empty);
        }

        // The request was not applied; ask once for the processing state
        // to tell why.
        return await ExplainMissingRowAsync(modelName, cancellationToken);
    }

    public async Task<IReadOnlyList<ManualSyncShopRow>> GetShopsAsync(CancellationToken cancellationToken)
    {
        var builder = ManualSyncCommandBuilder.BuildShops();
        return (await GetResultsAsync<ManualSyncShopRow>(builder)) ?? Array.Empty<ManualSyncShopRow>();
    }

    public async Task<IReadOnlyList<ManualSyncModelKeyInfo>> GetKeyDefinitionsAsync(CancellationToken cancellationToken)
    {
        var builder = ManualSyncCommandBuilder.BuildKeyDefinitions();
        // Each row's PrimaryKeyOfficeLine text is normalised into a column list before the count
        // filter applies, so the filter sees normalised columns rather than the raw text.
        var rows = (await GetResultsAsync<KeyDefinitionRow>(builder)) ?? Array.Empty<KeyDefinitionRow>();

        // Keys that are empty or longer than the ERP columns are skipped.
        return rows
            .Select(row => new ManualSyncModelKeyInfo
            {
                ModelName = row.ModelName,
                KeyColumns = ManualSyncCommandBuilder.NormaliseKeyColumns(row.PrimaryKeyOfficeLine)
            })
            .Where(info => info.KeyColumns.Count > 0 && info.KeyColumns.Count <= ErpColumnCount)
            .ToArray();
    }

    public async Task<ManualSyncResult> RequestRecordRunAsync(ManualRecordRequest request,
        CancellationToken cancellationToken)
    {
        // Resolve the key before touching anything.
        var definitions = await GetKeyDefinitionsAsync(cancellationToken);
        // Model names match case-insensitively; if two definitions share a name, the first one
        // wins.
        var definition = definitions.FirstOrDefault(info =>
            info.ModelName.Equals(request.ModelName, StringComparison.OrdinalIgnoreCase));

        if (definition == null)
        {
            return ManualSyncResult.UnknownModel();
        }

        // The view name is wrapped in brackets in the dbo schema here and passed whole to the
        // exists, record and pending builders.
        var viewName = $"[dbo].[{TableNames.SyncTables.GetViewName(definition.ModelName)}]";

        // Only SqlException is caught; the key definition lookup above runs outside this block.
        try
        {
            if (!await ViewExistsAsync(viewName))
            {
                return ManualSyncResult.ViewMissing();
            }

            // The key must belong to a record that exists in the view.
            var existsBuilder = ManualSyncCommandBuilder.BuildRecordExists(viewName, definition.KeyColumns,
                request.KeyValues, request.ShopId);
            // Any returned row counts as a hit; the value itself is never read.
            var found = await GetResultsAsync<int>(existsBuilder);

            if (found == null || found.Length == 0)
            {
                return ManualSyncResult.RecordNotFound();
            }

            // A key that already waits in the queue is not added again.
            var pendingBuilder = ManualSyncCommandBuilder.BuildPendingRequestExists(definition.ModelName,
                definition.KeyColumns, request.KeyValues, request.ShopId);
            // The duplicate check uses the same key columns, values and shop as the insert, so a
            // request is treated as a duplicate only when all of them match.
            var pending = await GetResultsAsync<int>(pendingBuilder);

            if (pending != null && pending.Length != 0)
            {
                return ManualSyncResult.AlreadyQueued();
            }

            var insertBuilder = ManualSyncCommandBuilder.BuildRecordInsert(definition.ModelName,
                definition.KeyColumns, request.KeyValues, request.ShopId,
                ProcessingPriorityDefaults.GetManualInsertPriority(definition.ModelName));

            // The priority comes from a per-model default, and the insert runs in its own
            // committed transaction.
            var affected = await ExecuteAffectingManyRowsAsync(insertBuilder, cancellationToken);

            // Zero affected rows gives NothingToDo; for example, 1 inserted row gives
            // Scheduled(1).
            return affected == 0 ? ManualSyncResult.NothingToDo() : ManualSyncResult.Scheduled(affected);
        }
        catch (SqlException ex)
        {
            return ManualSyncResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Any row returned by the probe means the view exists.
    /// </summary>
    private async Task<bool> ViewExistsAsync(string viewName)
    {
        var builder = ManualSyncCommandBuilder.BuildViewExists(viewName);
        var found = await GetResultsAsync<int>(builder);
        return found != null && found.Length > 0;
    }

    public async Task<IReadOnlyList<OrderStatusBacklogRow>> GetOrderStatusBacklogAsync(CancellationToken cancellationToken)
    {
        var rows = new List<OrderStatusBacklogRow>();

        // Only the kinds that may actually be re-queued get a probe.
        foreach (var kind in Enum.GetValues<OrderStatusKind>().Where(OrderStatusViews.SupportsManualRequeue))
        {
            // A view that returns nothing counts as unavailable with no
            // pending rows instead of failing the screen.
            var builder = ManualSyncCommandBuilder.BuildOrderStatusBacklog(kind);
            // The first value is taken as the pending count. For example, [7] gives available with
            // 7 pending, while an empty or null result gives unavailable with 0.
            var found = await GetResultsAsync<int>(builder);

            rows.Add(new OrderStatusBacklogRow
            {
                Kind = kind,
                IsAvailable = found != null && found.Length > 0,
                PendingRows = found != null && found.Length > 0 ? found[0] : 0
            });
        }

        return rows;
    }

    public async Task<ManualSyncResult> RequeueOrderStatusAsync(OrderStatusKind kind, CancellationToken cancellationToken)
    {
        // This check uses the same filter as the backlog probe, so a kind that passes is always
        // present in the backlog and First below always finds it.
        if (!OrderStatusViews.SupportsManualRequeue(kind))
        {
            return ManualSyncResult.Failed(
                $"'{kind}' cannot be re-queued by hand. Every document would be paid out again, including " +
                "the ones settled before this connector was installed.");
        }

        // Look the kind up once more instead of trusting a displayed count.
        var backlog = await GetOrderStatusBacklogAsync(cancellationToken);
        var entry = backlog.First(row => row.Kind == kind);

        // A missing view is reported before an empty backlog; a requeue runs only when the fresh
        // count is above zero.
        if (!entry.IsAvailable)
        {
            return ManualSyncResult.ViewMissing();
        }

        if (entry.PendingRows == 0)
        {
            return ManualSyncResult.NothingToDo();
        }

        try
        {
            var builder = ManualSyncCommandBuilder.BuildOrderStatusRequeue(kind);
            // The requeue can still affect zero rows if the backlog drained after the recount,
            // which again yields NothingToDo.
            var affected = await ExecuteAffectingManyRowsAsync(builder, cancellationToken);

            return affected == 0 ? ManualSyncResult.NothingToDo() : ManualSyncResult.Scheduled(affected);
        }
        catch (SqlException ex)
        {
            return ManualSyncResult.Failed(ex.Message);
        }
    }

    private async Task<ManualSyncResult> ExplainMissingRowAsync(string modelName, CancellationToken cancellationToken)
    {
        try
        {
            var builder = ManualSyncCommandBuilder.BuildProcessingState(modelName);
            // Only the first state value is read.
            var state = await GetResultsAsync<short>(builder);

            if (state == null || state.Length == 0)
            {
                // No state row for the model.
                return ManualSyncResult.UnknownModel();
            }

            // A state of 2 maps to AlreadyRunning; any other value maps to NotApplicable.
            return state[0] == 2
                ? ManualSyncResult.AlreadyRunning()
                : ManualSyncResult.NotApplicable();
        }
        catch (SqlException ex)
        {
            return ManualSyncResult.Failed(ex.Message);
        }
    }

    // Runs the statement in its own transaction and returns the number of
    // rows it affected; a failure rolls the whole statement back.
    private async Task<int> ExecuteAffectingManyRowsAsync(IQueryBuilder queryBuilder, CancellationToken cancellationToken)
    {
        // A fresh connection is opened from the connection string for each call and disposed on
        // exit, so every call commits independently.
        await using var connection = new SqlConnection(DatabaseContext.DatabaseConnection.ConnectionString);
        await connection.OpenAsync(cancellationToken);

        // The cast is needed because BeginTransactionAsync returns a DbTransaction; the
        // transaction is passed to Dapper so the statement joins it.
        await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(cancellationToken);

        try
        {
            var affected = await connection.ExecuteAsync(new CommandDefinition(
                queryBuilder.GetQueryCommand(),
                queryBuilder.GetQueryParameter(),
                transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));

            await transaction.CommitAsync(cancellationToken);

            return affected;
        }
        catch
        {
            // Rollback then rethrow, so callers still see the SqlException and turn it into a
            // Failed result.
            if (transaction.Connection != null)
            {
                await transaction.RollbackAsync(cancellationToken);
            }

            throw;
        }
    }

    private static string BuildDescription(ManualRunKind kind, string requestedBy)
    {
        // Unlock and ResetTrackingWindow get their own prefixes; any other kind falls back to the default
        // prefix.
        var prefix = kind switch
        {
            ManualRunKind.Unlock => "Manuell entsperrt",
            ManualRunKind.ResetTrackingWindow => "Change-Tracking-Fenster manuell zurueckgesetzt",
            _ => "Manuell angefordert"
        };

        // The timestamp uses local time in day.month.year order with seconds.
        return $"{prefix} von {requestedBy} am {DateTime.Now:dd.MM.yyyy HH:mm:ss}";
    }

    /// <summary>
    /// Positional record that Dapper fills from the two columns of the key definition query.
    /// </summary>
    private sealed record KeyDefinitionRow(string ModelName, string PrimaryKeyOfficeLine);
}
