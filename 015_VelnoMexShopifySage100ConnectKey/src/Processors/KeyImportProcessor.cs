using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;

/// <summary>
/// Re-reads the <b>ERP keys</b> of the existing Shopify variants. A variant whose key is missing locally
/// would be <b>created a second time</b>. This processing reads the variants over the bulk API and
/// restores the map.
/// </summary>
public class KeyImportProcessor(
    Lazy<IBulkQueryRunner> bulkQueryRunner,
    Lazy<IKeyImportStageContext> stageContext,
    Lazy<IKeyImportContext> keyImportContext,
    ILogger<KeyImportProcessor> logger)
{

    /// <summary>
    /// Reads every variant with its options and where its ERP counterparty is keyed — the product, and the inventory
    /// item.
    /// </summary>
    internal /*lang=json*/ const string ProductVariantExportQuery =
        """
        {
          productVariants {
            edges {
              node {
                id
                sku
                selectedOptions { name value }
                product { id }
                inventoryItem { id }
              }
            }
          }
        }
        """;

    /// <summary>
    /// Takes a snapshot of the variants, hands their keys to the import and stamps the outcome into the report.
    /// </summary>
    /// <param name="shopId">The shop.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task<KeyImportReport?> RunAsync(short shopId, CancellationToken cancellationToken)
    {
        var stagedCount = 0;
        var snapshotStartedAt = DateTime.Now;

        var outcome = await bulkQueryRunner.Value.RunAsync<ShopVariantLine>(shopId, ProductVariantExportQuery,
            async (lines, token) => stagedCount = await stageContext.Value.ReplaceAsync(shopId, lines, token),
            cancellationToken);

        if (!outcome.IsCompleted)
        {
            logger.LogInformation(
                "Key import for shop {ShopId} did nothing this cycle ({Outcome}): {Message}", shopId, outcome.Kind,
                outcome.Message);
            return null;
        }

        // The snapshot time is only handed on when this cycle ran the bulk query itself; for an adopted
        // job it is left out.
        var report = await keyImportContext.Value.ApplyAsync(
            shopId, stagedCount, outcome.WasAdopted ? null : snapshotStartedAt, cancellationToken);

        logger.LogInformation(
            "Key import for shop {ShopId}: {StagedCount} Shop-Varianten gelesen, zugeordnet {ProductsMapped} Produkte / {BundlesMapped} Stücklisten / {VariantsMapped} Varianten / {InventoryItemsMapped} Bestandsobjekte. Gruppen (mehrere Sage-Einzelartikel je Produkt): {GroupsRecorded}, davon in Sage geführt und deshalb unangetastet: {GroupsManaged}. Mehrfach belegte ERP-Schlüssel: {DuplicateKeysRemoved} als nachweislich tot entfernt, {DuplicateKeysUndecided} weiterhin offen. Konflikte: {ConflictSummary}",
            shopId, report.StagedCount, report.ProductsMapped, report.BundlesMapped, report.VariantsMapped,
            report.InventoryItemsMapped, report.GroupsRecorded, report.GroupsManaged, report.DuplicateKeysRemoved,
            report.DuplicateKeysUndecided, report.ConflictSummary);

        return report;
    }
}
