/*
 * Builds the bulk upsert input for product groups and starts the product bulk upsert. Each
 * ProductGroupContainer among the transfer objects becomes one product. The group's named option
 * axes become the product options, and each member becomes a variant. Country-of-origin and
 * unit-price mappings are loaded once per call and shared by every variant of the batch. Their
 * reporters log what they collected after all products are mapped. The base class turns the
 * returned inputs into the upload whose path reaches TransferAsync.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Sends a product group as one matrix product through the product bulk upsert: the group's option axes
/// become the product options, each member article one variant carrying its option values. The results
/// are read back by the ProductGroup bulk processor.
/// </summary>
internal class ProductGroupTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    Lazy<ICountryOfOriginMappingContext> countryOfOriginMappingContext,
    Lazy<IUnitPriceMeasurementMappingContext> unitPriceMeasurementMappingContext,
    ILogger<ProductGroupTransferProcessor> logger)
    : BaseBulkTransferProcessor<BulkProductVariant>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    /// <summary>
    /// Compared case-insensitively with each transfer object's model name.
    /// </summary>
    private const string ProductGroupModelName = "ProductGroup";

    public override Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
    {
        // Claims the batch only when every object is a product group. All returns true for an
        // empty list, so an empty batch is claimed too.
        return Task.FromResult(transferObject.All(x => x.Value.ModelName.Equals(ProductGroupModelName, StringComparison.OrdinalIgnoreCase)));
    }

    protected override async Task<BulkProductVariant[]> GetUpsertOptionsAsync(CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects, IFileUploadClient fileClient)
    {
        // Mappings are read here once per batch rather than once per variant. The Lazy wrappers
        // create the mapping contexts only when the first upsert needs them.
        var countryOfOrigin = new CountryOfOriginMap(await countryOfOriginMappingContext.Value.GetMappingsAsync());
        var unitPrice = new UnitPriceMeasurementResolver(await unitPriceMeasurementMappingContext.Value.GetMappingsAsync());

        // OfType silently drops models that are not ProductGroupContainer, so the array can be
        // shorter than transferObjects. Null description, vendor and status are sent as empty
        // strings. Seo stays null unless a title or a description exists.
        var products = transferObjects.Values
            .Select(x => x.Model)
            .OfType<ProductGroupContainer>()
            .Select(c => new BulkProductVariant
            {
                Input = new BulkProductVariationInput
                {
                    Id = c.ShopifyProductId,
                    Title = c.Title,
                    DescriptionHtml = c.DescriptionHtml ?? "",
                    Vendor = c.Vendor ?? "",
                    Status = c.Status ?? "",
                    Seo = c.SeoTitle != null || c.SeoDescription != null
                        ? new SeoInput { Title = c.SeoTitle, Description = c.SeoDescription }
                        : null,
                    ProductOptions = MapOptions(c),
                    Variants = c.Members.Select(m => MapVariant(c, m, countryOfOrigin, unitPrice)).ToArray()
                }
            })
            .ToArray();

        // Reporting follows ToArray, which forces the mapping, so both maps have seen every
        // variant's lookup before they are reported.
        CountryOfOriginReporter.Report(Logger, countryOfOrigin);
        UnitPriceMeasurementReporter.Report(Logger, unitPrice);

        return products;
    }

    protected override async Task<BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath)
    {
        // CancellationToken.None means the upsert cannot be cancelled from here.
        return await ClientFactory.GetProductClient(shopId).UpsertProductAsync(uploadPath, CancellationToken.None);
    }

    /// <summary>
    /// The used option axes in their order, each with the distinct values of the members.
    /// </summary>
    private static IEnumerable<int> UsedAxes(ProductGroupContainer container)
    {
        // Returns axis indices, not names, and skips blank names. Keeping the indices lets a later
        // axis still line up with each member's OptionValues even when an earlier axis is unused.
        // Example: names ["Color", "", "Size"] give 0 and 2.
        return Enumerable.Range(0, container.OptionNames.Length).Where(i => !string.IsNullOrWhiteSpace(container.OptionNames[i]));
    }

    private static BulkProductOptionInput[] MapOptions(ProductGroupContainer container)
    {
        // Position counts only the used axes, starting at 1: with axes 0 and 2, Color gets 1 and
        // Size gets 2. Values are the members' non-blank values on that axis in first-seen order.
        // Distinct uses the default case-sensitive comparison, so "Red" and "red" stay two values.
        return UsedAxes(container)
            .Select((axis, position) => new BulkProductOptionInput
            {
                Name = container.OptionNames[axis]!,
                Position = position + 1,
                Values = container.Members
                    .Select(m => m.OptionValues[axis])
                    .Where(v => !string.IsNullOrWhiteSpace(v))
                    .Distinct()
                    .Select(v => new BulkProductVariantOptionValueInput { Name = v! })
                    .ToArray()
            })
            .ToArray();
    }

    private static BulkProductVariantInput MapVariant(ProductGroupContainer container, ProductGroupMember member, CountryOfOriginMap countryOfOrigin, UnitPriceMeasurementResolver unitPrice)
    {
        var variant = member.Variant;
        // When the resolver returns null, ShowUnitPrice below is false and no measurement is sent.
        var measurement = unitPrice.Resolve(variant.UnitPriceUnit, variant.UnitPriceQuantityValue, variant.UnitPriceReferenceValue, variant.PriceUnit);

        // Id and Position come from the member's group row, so existing variants are addressed by
        // id and ordered by MemberSortOrder. OptionValues walks the same UsedAxes as MapOptions,
        // so every variant names one value per product option; a missing value is sent as "".
        // Stock is sent as the "available" quantity at the variant's location.
        return new BulkProductVariantInput
        {
            Id = member.GroupRow.MemberVariantId,
            Position = member.GroupRow.MemberSortOrder,
            Price = variant.Price,
            CompareAtPrice = variant.CompareAtPrice,
            Barcode = BarcodeNormalizer.Normalize(variant.Barcode),
            UnitPriceMeasurement = measurement,
            ShowUnitPrice = measurement != null,
            Sku = variant.Sku,
            Taxable = variant.Taxable,
            InventoryPolicy = variant.InventoryPolicy,
            OptionValues = UsedAxes(container)
                .Select(axis => new BulkProductVariantOptionsInput { OptionName = container.OptionNames[axis]!, Name = member.OptionValues[axis] ?? "" })
                .ToArray(),
            InventoryItem = new ProductVariantInventoryItem
            {
                Sku = variant.Sku,
                Tracked = variant.Tracked,
                CountryCodeOfOrigin = countryOfOrigin.Resolve(variant.CountryOfOrigin)
            },
            InventoryQuantities = new ProductVariantInventoryInput("available", variant.LocationId, variant.Quantity)
        };
    }
}
