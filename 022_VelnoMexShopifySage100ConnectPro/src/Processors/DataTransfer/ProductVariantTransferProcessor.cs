/*
 * Turns queued product-variant changes from the ERP into bulk variant update rows and sends them
 * to Shopify as a bulk operation. The base bulk processor is given the JSONL parser, bulk file
 * client and client factory. This class supplies the batch acceptance test, the rows, and the call
 * that starts the bulk update from an upload path. Country-of-origin and unit-price mappings are
 * read from their contexts each time rows are built, and the resolution results are handed to the
 * reporters for logging afterwards.
 */
#region

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

#endregion

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

internal class ProductVariantTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    Lazy<ICountryOfOriginMappingContext> countryOfOriginMappingContext,
    Lazy<IUnitPriceMeasurementMappingContext> unitPriceMeasurementMappingContext,
    ILogger<ProductVariantTransferProcessor> logger)
    : BaseBulkTransferProcessor<BulkProductVariantUpsertOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
    {
        // Accepts the batch only when every entry's model name is ProductVariant, ignoring case.
        // One foreign entry rejects the whole batch, and an empty batch is accepted. The model
        // name, operation and state arguments are not consulted.
        if (transferObject.Any(x => !x.Value.ModelName.Equals("ProductVariant", StringComparison.OrdinalIgnoreCase)))
            return Task.FromResult(false);

        return Task.FromResult(true);
    }

    protected override async Task<BulkProductVariantUpsertOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        IFileUploadClient fileClient)
    {
        // Both mapping tables are loaded fresh on every call. The Lazy wrappers mean each context
        // is only created the first time a batch reaches this point.
        var countryOfOrigin = new CountryOfOriginMap(await countryOfOriginMappingContext.Value.GetMappingsAsync());
        var unitPrice = new UnitPriceMeasurementResolver(
            await unitPriceMeasurementMappingContext.Value.GetMappingsAsync());
        // Entries whose model is not a ProductVariantUpdate are skipped silently, so the result
        // can be shorter than the input. The operation type and file client are not used.
        var result = transferObjects.Where(x => x.Value.Model is ProductVariantUpdate)
                                    .Select(x => (ProductVariantUpdate)x.Value.Model)
                                    .Select(x =>
                                    {
                                        // A null result from the resolver means no unit price
                                        // measurement is built for this variant.
                                        var baseUnit = unitPrice.Resolve(
                                            x.UnitPriceUnit,
                                            x.UnitPriceQuantityValue,
                                            x.UnitPriceReferenceValue,
                                            x.PriceUnit
                                        );
                                        var variantUpsert = new BulkProductVariantUpsertOptions(
                                            x.ProductId,
                                            x.Id,
                                            x.Price.Value,
                                            x.CompareAtPrice,
                                            x.Taxable,
                                            new BulkVariantInventoryItemInput
                                            {
                                                Sku = x.Sku,
                                                Tracked = x.InventoryTracked,
                                                CountryCodeOfOrigin = countryOfOrigin.Resolve(x.CountryOfOrigin)
                                            }
                                        )
                                        {
                                            // ShowUnitPrice is true only when a measurement was
                                            // resolved, so a unit price is never flagged for
                                            // display without one. The barcode passes through the
                                            // normalizer before it is sent.
                                            InventoryPolicy = x.InventoryPolicy,
                                            Barcode = BarcodeNormalizer.Normalize(x.Barcode),
                                            UnitPriceMeasurement = baseUnit,
                                            ShowUnitPrice = baseUnit is not null
                                        };

                                        return variantUpsert;
                                    })
                                    .ToArray();
        // ToArray above runs the whole projection first, so every Resolve call on both maps has
        // happened before the reporters log them.
        CountryOfOriginReporter.Report(logger, countryOfOrigin);
        UnitPriceMeasurementReporter.Report(logger, unitPrice);
        return result;
    }

    /// <summary>
    /// Starts the bulk variant update for the given shop from the already uploaded file. With
    /// CancellationToken.None the call cannot be cancelled from here.
    /// </summary>
    protected override async Task<BulkOperationContainerDto> TransferAsync(
        short shopId,
        CrudOperationType operationType,
        string uploadPath) =>
        await ClientFactory.GetProductVariantClient(shopId)
                           .ProductVariantsBulkUpdateAsync(uploadPath, CancellationToken.None);
}
