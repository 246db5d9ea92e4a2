/*
 * Turns a batch of ERP product containers into Shopify bulk product upserts and submits them for
 * one shop. GetUpsertOptionsAsync loads the country-of-origin and unit-price mappings once per
 * batch and builds one BulkProductVariant per container, with its options and variants.
 * TransferAsync then sends the uploaded data through the shop's product client.
 * MapBulkProductOptionInput and MapBulkProductVariantInput must take the same branch for a given
 * container, because each variant's option values have to match the product options declared
 * beside it. Both methods pick the branch with the same blank-VariationLabel test, which keeps
 * them in step.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Base;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer
{
    /// <summary>
    /// Bulk operation processor for transferring product data to Shopify.
    /// Handles mapping of ERP product base information and variants into Shopify GraphQL inputs
    /// and uploads via bulk mutation.
    /// </summary>
    internal class ProductTransferProcessor : BaseBulkTransferProcessor<BulkProductVariant>
    {
        /// <summary>
        /// Lazy, so the mapping contexts are only created on the first .Value call, inside
        /// GetUpsertOptionsAsync; constructing the processor or calling CanHandleAsync never
        /// touches them.
        /// </summary>
        private readonly Lazy<ICountryOfOriginMappingContext> _countryOfOriginMappingContext;
        private readonly Lazy<IUnitPriceMeasurementMappingContext> _unitPriceMeasurementMappingContext;
        private readonly ILogger<ProductTransferProcessor> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductTransferProcessor"/> class.
        /// </summary>
        public ProductTransferProcessor(
            JsonLParser jsonLParser,
            IBulkFileClient bulkFileClient,
            IGraphQLClientFactory clientFactory,
            Lazy<ICountryOfOriginMappingContext> countryOfOriginMappingContext,
            Lazy<IUnitPriceMeasurementMappingContext> unitPriceMeasurementMappingContext,
            ILogger<ProductTransferProcessor> logger
            ) : base(logger, jsonLParser, bulkFileClient, clientFactory)
        {
            _countryOfOriginMappingContext = countryOfOriginMappingContext;
            _unitPriceMeasurementMappingContext = unitPriceMeasurementMappingContext;
            // The base class also receives the logger, but this class keeps its own typed
            // reference to pass to the country-of-origin and unit-price reporters after mapping.
            _logger = logger;
        }

        /// <summary>
        /// Determines whether this processor can handle a given model.
        /// </summary>
        /// <param name="modelName">The shopify model name (e.g., "Product").</param>
        /// <param name="operationType">The CRUD operation type (e.g., Upsert).</param>
        /// <param name="processingState">The synchronisation or connectivity state of the transfer object.</param>
        /// <param name="transferObject">The collection of Shopify-ready transfer objects.</param>
        /// <returns>Task returning <c>true</c> if handled by this processor.</returns>
        public override Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
        {
            // One entry whose model name is not "Product" (compared case-insensitively) rejects
            // the whole batch. An empty list has no such entry, so it returns true.
            if (transferObject.Any(x => !x.Value.ModelName.Equals("Product", StringComparison.OrdinalIgnoreCase)))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Maps individual ERP models to Shopify inputs grouped as a <see cref="ProductVariant"/>.
        /// </summary>
        /// <param name="operationType">The CRUD operation type.</param>
        /// <param name="transferObjects">The transfer objects to map ERP and Shopify models.</param>
        /// <param name="fileClient">The file client used for uploading and processing bulk data.</param>
        /// <returns>An array of <see cref="BulkProductVariant"/>.</returns>
        protected override async Task<BulkProductVariant[]> GetUpsertOptionsAsync(CrudOperationType operationType,
            SortedList<int, IShopifyTransferObject> transferObjects,
            IFileUploadClient fileClient)
        {
            // Both mapping sets are loaded once per call and then shared by every variant in the
            // batch, rather than fetched per variant.
            var countryOfOriginMappings = await _countryOfOriginMappingContext.Value.GetMappingsAsync();
            var countryOfOrigin = new CountryOfOriginMap(countryOfOriginMappings);

            var measurementMappings = await _unitPriceMeasurementMappingContext.Value.GetMappingsAsync();
            var unitPrice = new UnitPriceMeasurementResolver(measurementMappings);

            // Entries whose model is not a ProductVariantContainer are skipped without notice.
            // Each remaining container becomes exactly one bulk product line. The product Id comes
            // from BaseVariation.ProductId, a null description becomes an empty string, and Seo
            // stays null when the container has no ProductSeo.
            var variants = transferObjects
                .Where(x => x.Value.Model is ProductVariantContainer)
                .Select(x => (ProductVariantContainer)x.Value.Model)
                .Select(c => new BulkProductVariant
                {
                    Input = new BulkProductVariationInput
                    {
                        DescriptionHtml = c.DescriptionHtml ?? "",
                        Id = c.BaseVariation.ProductId,
                        Vendor = c.Vendor,
                        Status = c.Status,
                        Title = c.Title,
                        Seo = c.ProductSeo != null
                            ? new SeoInput
                            {
                                Title = c.ProductSeo.Title,
                                Description = c.ProductSeo.Description
                            }
                            : null,
                        ProductOptions = MapBulkProductOptionInput(c, c.Variants),
                        Variants = MapBulkProductVariantInput(c, c.Variants, countryOfOrigin, unitPrice)
                    }
                })
                .ToArray();

            // The LINQ pipeline is lazy and only runs inside ToArray above. By the time the map
            // and resolver reach the reporters, every variant in the batch has already been
            // resolved through them.
            CountryOfOriginReporter.Report(_logger, countryOfOrigin);
            UnitPriceMeasurementReporter.Report(_logger, unitPrice);

            return variants;
        }

        /// <summary>
        /// Executes the asynchronous transfer of BulkProductVariant data to Shopify.
        /// </summary>
        /// <param name="shopId">Target Shopify shop ID.</param>
        /// <param name="operationType">The CRUD operation type (Create, Update, etc.).</param>
        /// <param name="uploadPath">Path of the uploaded JSONL data.</param>
        /// <returns>A <see cref="BulkOperationContainerDto"/> containing the result of the bulk upsert.</returns>
        protected override async Task<BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType,
            string uploadPath)
        {
            // A product client is obtained per shop id, so each call targets only the shop it was
            // given.
            var productClient = ClientFactory.GetProductClient(shopId);

            // CancellationToken.None means this upload cannot be cancelled from this method once
            // started.
            var result = await productClient.UpsertProductAsync(uploadPath, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Maps the <see cref="BulkProductOptionInput"/> Shopify API payload using the specified ERP <see cref="ProductVariant"/> data.
        /// When the variation label is empty, a single default "Title"/"Default Title" option is emitted;
        /// the second option is omitted when any variant has no second variation name.
        /// </summary>
        /// <param name="productVariantContainer">The product variant.</param>
        /// <param name="variants">The product variants to map.</param>
        /// <returns>An array containing <see cref="BulkProductOptionInput"/>.</returns>
        private static BulkProductOptionInput[] MapBulkProductOptionInput(ProductVariantContainer productVariantContainer, ProductVariant[] variants)
        {
            // A blank or whitespace label marks a product with no real variations. Shopify then
            // gets the single "Title" option with the value "Default Title", which matches the
            // option value set in MapBulkProductVariantInput's matching branch.
            if (string.IsNullOrWhiteSpace(productVariantContainer.VariationLabel))
            {
                return
                [
                    new BulkProductOptionInput
                    {
                        Name = "Title",
                        Values =
                        [
                            new BulkProductVariantOptionValueInput { Name = "Default Title" }
                        ]
                    }
                ];
            }

            List<BulkProductOptionInput> productOptions = [];
            // Option names come from the first variant only, so every variant is expected to share
            // the same VariationName1/VariationName2. First() throws InvalidOperationException
            // when the variants array is empty.
            var firstVariant = variants.First();

            // Values are the distinct VariationDescription1 entries in order of first appearance,
            // not sorted by VariationOrder1. For descriptions Red, Blue, Red, the values are Red
            // then Blue.
            var optionOne = new BulkProductOptionInput
            {
                Name = firstVariant.VariationName1,
                Position = 1,
                Values = variants
                    .GroupBy(g => g.VariationDescription1)
                    .Select(x => new BulkProductVariantOptionValueInput
                    {
                        Name = x.Key
                    })
                    .ToArray()
            };

            productOptions.Add(optionOne);

            // If even one variant has a blank VariationName2, the product is sent with only the
            // first option. For example, three variants where one lacks a second name yield a
            // single option.
            if (variants.Any(x => string.IsNullOrWhiteSpace(x.VariationName2)))
            {
                return productOptions.ToArray();
            }

            // Reached only when every variant has a second option name. The values are grouped the
            // same way as the first option, by distinct VariationDescription2 in order of first
            // appearance.
            var optionTwo = new BulkProductOptionInput
            {
                Name = firstVariant.VariationName2,
                Position = 2,
                Values = variants
                    .GroupBy(g => g.VariationDescription2)
                    .Select(x => new BulkProductVariantOptionValueInput
                    {
                        Name = x.Key
                    })
                    .ToArray()
            };

            productOptions.Add(optionTwo);

            return productOptions.ToArray();
        }

        /// <summary>
        /// Resolves the Shopify <see cref="UnitPriceMeasurementInput"/> for a variant via the measurement resolver.
        /// </summary>
        private static UnitPriceMeasurementInput ResolveMeasurement(
            UnitPriceMeasurementResolver unitPrice,
            ProductVariant variant)
        {
            // Passes the variant's unit, quantity, reference value and price unit to the batch
            // resolver. Callers treat a null result as "no unit price", which sets ShowUnitPrice
            // to false.
            return unitPrice.Resolve(
                variant.UnitPriceUnit,
                variant.UnitPriceQuantityValue,
                variant.UnitPriceReferenceValue,
                variant.PriceUnit);
        }

        /// <summary>
        /// Maps the <see cref="BulkProductVariantInput"/> Shopify API payload using the specified ERP <see cref="ProductVariant"/> data.
        /// </summary>
        /// <param name="productVariantContainer">The product variant.</param>
        /// <param name="variants">The product variants to map.</param>
        /// <param name="countryOfOrigin">The country of origin map resolved once for the batch.</param>
        /// <param name="unitPrice">The resolver that maps an ERP measurement to a Shopify unit price measurement.</param>
        /// <returns>An array containing <see cref="BulkProductVariantInput"/>.</returns>
        internal static BulkProductVariantInput[] MapBulkProductVariantInput(ProductVariantContainer productVariantContainer, ProductVariant[] variants, CountryOfOriginMap countryOfOrigin, UnitPriceMeasurementResolver unitPrice)
        {
            // Same blank-label test as MapBulkProductOptionInput, so a product sent with the
            // default Title option also gets exactly one variant bound to it.
            if (string.IsNullOrWhiteSpace(productVariantContainer.VariationLabel))
            {
                // In this branch the variant data comes from the container's BaseVariation, and
                // the variants array is not read at all.
                var variant = productVariantContainer.BaseVariation;
                var measurement = ResolveMeasurement(unitPrice, variant);

                return
                [
                    new BulkProductVariantInput
                    {
                        // The barcode is normalized before sending. ShowUnitPrice is true only
                        // when the resolver returned a measurement. The SKU is set on both the
                        // variant and its inventory item.
                        Id = variant.Id,
                        Price = variant.Price,
                        CompareAtPrice = variant.CompareAtPrice,
                        Barcode = BarcodeNormalizer.Normalize(variant.Barcode),
                        UnitPriceMeasurement = measurement,
                        ShowUnitPrice = measurement != null,
                        Sku = variant.Sku,
                        Taxable = variant.Taxable,
                        InventoryPolicy = variant.InventoryPolicy,
                        OptionValues = new[]
                        {
                            new BulkProductVariantOptionsInput
                            {
                                // These names must equal the option name and value declared in
                                // MapBulkProductOptionInput's default branch, or the variant would
                                // reference an option value the product does not have.
                                Name = "Default Title",
                                OptionName = "Title"
                            }
                        },
                        InventoryItem = new ProductVariantInventoryItem
                        {
                            Sku = variant.Sku,
                            Tracked = variant.Tracked,
                            CountryCodeOfOrigin = countryOfOrigin.Resolve(variant.CountryOfOrigin)
                        },
                        InventoryQuantities = new ProductVariantInventoryInput(
                            "available",
                            variant.LocationId,
                            variant.Quantity)
                    }
                ];
            }

            List<BulkProductVariantInput> variantInputs = [];
            // Variants are sent in VariationOrder1 order, and that value also becomes each
            // variant's Position. OrderBy is stable, so variants with equal order values keep
            // their input order.
            var variantList = variants.OrderBy(x => x.VariationOrder1);

            foreach (var variant in variantList)
            {
                // Every variant carries a value for the first option, pairing its VariationName1
                // with its VariationDescription1.
                var bulkProductVariantOptionsInput = new List<BulkProductVariantOptionsInput>
                {
                    new()
                    {
                        OptionName = variant.VariationName1,
                        Name = variant.VariationDescription1,
                    },
                };

                // A second option value is added only when every variant has a VariationName2,
                // as in MapBulkProductOptionInput, and this variant has a non-blank
                // VariationDescription2. A single-option variant therefore carries one option
                // value.
                if (!variants.Any(x => string.IsNullOrWhiteSpace(x.VariationName2))
                    && !string.IsNullOrWhiteSpace(variant.VariationDescription2))
                {
                    bulkProductVariantOptionsInput.Add(new BulkProductVariantOptionsInput
                    {
                        OptionName = variant.VariationName2,
                        Name = variant.VariationDescription2,
                    });
                }

                var measurement = ResolveMeasurement(unitPrice, variant);

                // Sets the "available" quantity at the variant's single LocationId to its ERP
                // Quantity. Only one location is sent per variant.
                var inventoryQuantities = new ProductVariantInventoryInput(
                    "available",
                    variant.LocationId,
                    variant.Quantity);

                // Built the same way as the default variant, except that the position and option
                // values come from the variation data.
                var bulkProductVariantInput = new BulkProductVariantInput
                {
                    Id = variant.Id,
                    Position = variant.VariationOrder1,
                    Price = variant.Price,
                    CompareAtPrice = variant.CompareAtPrice,
                    Barcode = BarcodeNormalizer.Normalize(variant.Barcode),
                    UnitPriceMeasurement = measurement,
                    ShowUnitPrice = measurement != null,
                    Sku = variant.Sku,
                    Taxable = variant.Taxable,
                    InventoryPolicy = variant.InventoryPolicy,
                    OptionValues = bulkProductVariantOptionsInput.ToArray(),
                    InventoryItem = new ProductVariantInventoryItem
                    {
                        Sku = variant.Sku,
                        Tracked = variant.Tracked,
                        CountryCodeOfOrigin = countryOfOrigin.Resolve(variant.CountryOfOrigin)
                    },
                    InventoryQuantities = inventoryQuantities
                };

                variantInputs.Add(bulkProductVariantInput);
            }

            return variantInputs.ToArray();
        }
    }
}
