/*
 * Collects additional-field results and metafield arrival checks from one fetch in memory, one
 * entry per key, and then writes them to the processing error list. Collect and CollectArrivals
 * both go through EntryFor, which creates each entry once and remembers the order in which keys
 * first appeared. FlushAsync walks that order and, for each key, deletes, inserts or updates the
 * error row found under ModelName, shop and key. It then asks the optional additional-field
 * context to prune rows whose mapping is gone. Nothing here clears the entries, so each FlushAsync
 * call writes the whole collected state again.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

/// <summary>
/// Sammelt die Zusatzfeld-Ergebnisse eines Abrufs je Mapping im Speicher und schreibt sie
/// gesammelt in die Fehlerliste.
/// </summary>
internal sealed class AdditionalFieldJournal
{
    /// <summary>
    /// Stored as the row's model name and used for the lookup in FlushEntryAsync, so rows written
    /// under a different name are no longer found.
    /// </summary>
    public const string ModelName = "OrderAdditionalFieldMapping";
    public const int MaxKeyLength = 200;

    private readonly short _shopId;
    private readonly Lazy<IProcessingErrorContext> _processingErrorContext;
    /// <summary>
    /// When null, FlushAsync skips the pruning step entirely.
    /// </summary>
    private readonly Lazy<IOrderAdditionalFieldContext>? _additionalFieldContext;
    private readonly ILogger _logger;

    /// <summary>
    /// Ordinal comparison means keys that differ only in case become separate entries and separate
    /// error rows.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Keeps keys in first-seen order so FlushAsync writes them in a stable sequence rather than in
    /// dictionary enumeration order.
    /// </summary>
    private readonly List<string> _order = new();

    public AdditionalFieldJournal(
        short shopId,
        Lazy<IProcessingErrorContext> processingErrorContext,
        ILogger logger,
        Lazy<IOrderAdditionalFieldContext>? additionalFieldContext = null)
    {
        _shopId = shopId;
        _processingErrorContext = processingErrorContext;
        _logger = logger;
        _additionalFieldContext = additionalFieldContext;
    }

    /// <summary>
    /// Übernimmt die Zusatzfeld-Ergebnisse eines Auftrags. Jedes Mapping erhält einen Eintrag;
    /// gescheiterte Ergebnisse werden als Problem gezählt.
    /// </summary>
    public void Collect(string shopifyOrderId, IReadOnlyCollection<AdditionalFieldOutcome>? outcomes)
    {
        // A null collection creates no entries, so existing error rows for that order's mappings
        // are neither cleared nor updated.
        if (outcomes == null)
        {
            return;
        }

        foreach (var outcome in outcomes)
        {
            var key = BuildMappingKey(outcome);

            // Successful outcomes also get an entry, with a count of zero, which lets FlushAsync
            // delete a stale error for that mapping.
            var entry = EntryFor(key);

            // Example: outcomes for orders A (problem), B (ok) and C (problem) on one mapping
            // leave ProblemCount 2, C's message and order id C.
            if (outcome.IsProblem)
            {
                entry.RecordProblem(shopifyOrderId, outcome.Message);
            }
        }
    }

    /// <summary>
    /// Übernimmt, welche konfigurierten Metafelder der Abruf geliefert hat. Ein Metafeld, das in
    /// keiner Bestellung ankam, wird als Problem vermerkt.
    /// </summary>
    public void CollectArrivals(IReadOnlyCollection<MetafieldArrival> arrivals, int orderCount)
    {
        foreach (var arrival in arrivals)
        {
            var entry = EntryFor(BuildArrivalKey(arrival));

            if (!arrival.Arrived)
            {
                // No order id is passed because a missing metafield is not tied to one order;
                // RecordProblem keeps any order id recorded earlier.
                entry.RecordProblem(null, DescribeMissingArrival(arrival, orderCount));
            }
        }
    }

    /// <summary>
    /// Schreibt die gesammelten Einträge in die Fehlerliste. Ein Eintrag ohne Problem entfernt einen
    /// bestehenden Fehler, andere legen ihn an oder schreiben ihn fort. Danach werden die Einträge
    /// entfernt, deren Mapping nicht mehr besteht.
    /// </summary>
    public async Task FlushAsync()
    {
        // Each key is written on its own; a failure is logged and the loop continues with the next
        // key.
        foreach (var key in _order)
        {
            var entry = _entries[key];

            try
            {
                await FlushEntryAsync(key, entry);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Could not record the additional field entry '{Key}' of shop {ShopId} in the error list.",
                    key, _shopId);
            }
        }

        // Runs after the per-key writes even when some of them failed.
        await RemoveEntriesWithoutMappingAsync();
    }

    /// <summary>
    /// Schlüssel eines Mappings aus Zielmodell, Quellart, Quellfeld und Benutzerfeld.
    /// </summary>
    internal static string BuildMappingKey(AdditionalFieldOutcome outcome)
        => AdditionalFieldJournalKeys.ForMapping(outcome.TargetModel, outcome.SourceKind, outcome.SourceField, outcome.UserField);

    internal static string BuildArrivalKey(MetafieldArrival arrival)
        => AdditionalFieldJournalKeys.ForArrival(arrival.SourceKind, arrival.Key);

    private async Task RemoveEntriesWithoutMappingAsync()
    {
        if (_additionalFieldContext == null)
        {
            return;
        }

        try
        {
            // The returned count is only logged when positive; exceptions are logged and not
            // rethrown.
            var removed = await _additionalFieldContext.Value.RemoveJournalEntriesWithoutMappingAsync(_shopId);

            if (removed > 0)
            {
                _logger.LogInformation(
                    "Removed {Count} additional field error entr(y/ies) of shop {ShopId} whose mapping no longer exists.",
                    removed, _shopId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Could not remove the additional field error entries of shop {ShopId} whose mapping no longer exists.",
                _shopId);
        }
    }

    private async Task FlushEntryAsync(string key, Entry entry)
    {
        var existing = await _processingErrorContext.Value.GetByModelKeyAsync(ModelName, _shopId, key);

        // The retry count in the log is the total accumulated in the row by earlier flushes.
        if (entry.ProblemCount == 0)
        {
            if (existing != null)
            {
                await _processingErrorContext.Value.DeleteAsync(existing.ProcessingErrorUId);

                _logger.LogInformation(
                    "Additional field entry '{Key}' of shop {ShopId} works again after {Retries} affected order(s); its error entry was removed.",
                    key, _shopId, existing.Retries);
            }

            return;
        }

        // A new row starts with this fetch's problem count as its Retries.
        if (existing == null)
        {
            await _processingErrorContext.Value.InsertAsync(new ProcessingError
            {
                ErpPrimaryKey = key,
                ShopifyId = entry.LastShopifyOrderId,
                ShopId = _shopId,
                ModelName = ModelName,
                ErrorType = ProcessingErrorType.Error,
                OperationType = CrudOperationType.Create,
                Message = entry.Message,
                Retries = entry.ProblemCount,
                LastRetry = DateTime.Now,
                CreatedAt = DateTime.Now
            });

            return;
        }

        // Identity fields come from the existing row, and this fetch's count is added, e.g.
        // Retries 5 plus 2 problems gives 7. ShopifyId keeps the old value when only arrival
        // problems were recorded.
        await _processingErrorContext.Value.UpdateAsync(new ProcessingError
        {
            ProcessingErrorUId = existing.ProcessingErrorUId,
            ErpPrimaryKey = existing.ErpPrimaryKey,
            ShopifyId = entry.LastShopifyOrderId ?? existing.ShopifyId,
            ShopId = existing.ShopId,
            ModelName = existing.ModelName,
            BulkId = existing.BulkId,
            BulkOrderId = existing.BulkOrderId,
            ErrorType = existing.ErrorType,
            OperationType = existing.OperationType,
            Message = entry.Message,
            Retries = existing.Retries + entry.ProblemCount,
            LastRetry = DateTime.Now,
            CreatedAt = existing.CreatedAt
        });
    }

    private Entry EntryFor(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
        {
            entry = new Entry();
            _entries.Add(key, entry);
            _order.Add(key);
        }

        return entry;
    }

    /// <summary>
    /// The message includes the number of fetched orders, so the reader can see how many orders
    /// lacked the key.
    /// </summary>
    private static string DescribeMissingArrival(MetafieldArrival arrival, int orderCount)
        => $"Das konfigurierte Metafeld '{arrival.Key}' ({arrival.SourceKind}) hat keine der {orderCount} " +
           $"abgerufenen Bestellung(en) geliefert. In der Regel gibt es den Schlüssel in diesem Shop nicht - Groß- und Kleinschreibung zählen. " +
           $"Die Belege entstehen ohne dieses Zusatzfeld.";

    /// <summary>
    /// Keeps a problem count, the last message and the last non-null order id.
    /// </summary>
    private sealed class Entry
    {
        public int ProblemCount { get; private set; }

        public string? Message { get; private set; }

        public string? LastShopifyOrderId { get; private set; }

        public void RecordProblem(string? shopifyOrderId, string? message)
        {
            ProblemCount++;
            Message = message;
            // A null order id does not overwrite one that was recorded earlier.
            LastShopifyOrderId = shopifyOrderId ?? LastShopifyOrderId;
        }
    }
}
