/*
 * Queues ProductMedia change requests when Product or ImageFile mappings are processed.
 * CreateChildrenAsync first checks that ProductMedia is a configured synchronized model with a
 * view, then branches on the parent name. For ImageFile parents, article images are prepared shop
 * by shop before any change request is created, and media are looked up by the Shopify primary
 * key. For Product parents, media are looked up by the ERP primary key. Each media key that the
 * product media context returns becomes one child change request tagged with the view name.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

public class ProductMediaChildObjectProvider : BaseChildObjectProvider
{
    private readonly IProductMediaContext _productMediaContext;
    /// <summary>
    /// Materialized once in the constructor so the injected sequence is not enumerated again for
    /// each shop selection.
    /// </summary>
    private readonly IArticleImagePreparation[] _imagePreparations;
    private readonly ILogger<ProductMediaChildObjectProvider> _logger;
    private const string OwnModelName = "ProductMedia";

    public ProductMediaChildObjectProvider(
        IViewContext viewContext,
        IProductMediaContext productMediaContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IEnumerable<IArticleImagePreparation> imagePreparations,
        ILogger<ProductMediaChildObjectProvider> logger)
        : base(viewContext, changeRequestContext, configurationDataProvider)
    {
        _productMediaContext = productMediaContext;
        _imagePreparations = imagePreparations.ToArray();
        _logger = logger;
    }

    public override string ModelName => OwnModelName;

    public override HashSet<string> ParentModelNames =>
        new(new[] { "Product", "ImageFile" }, StringComparer.OrdinalIgnoreCase);

    public override ValueTask<bool> CanProvideChildrenAsync(string parentModelName, CrudOperationType operationType,
        IModelKeyMapping[] modelKeyMappings) =>
        ValueTask.FromResult(
            parentModelName.Equals("Product", StringComparison.OrdinalIgnoreCase) ||
            parentModelName.Equals("ImageFile", StringComparison.OrdinalIgnoreCase)
        );

    public override async Task<bool> CreateChildrenAsync(string parentModelName, CrudOperationType operationType,
        IModelKeyMapping[] modelKeyMappings)
    {
        var synchronizedModel = ConfigurationDataProvider.FindModel(OwnModelName);
        if (synchronizedModel == null)
        {
            // When ProductMedia is not set up for synchronization, the call succeeds with nothing
            // queued.
            return true;
        }

        var view = await ViewContext.GetViewAsync(OwnModelName);
        if (string.IsNullOrWhiteSpace(view?.ViewName))
        {
            // A configured model that has no usable view is treated as a setup error and stops
            // processing by throwing.
            throw new InvalidOperationException($"No view found for '{OwnModelName}'!");
        }

        // Upper-casing gives the same case-insensitive match as CanProvideChildrenAsync. Any other
        // parent name returns false.
        switch (parentModelName.ToUpperInvariant())
        {
            case "IMAGEFILE":
                // Preparation runs for every mapping passed in, whatever its ModelName. The change
                // requests after it are made only for the mappings whose ModelName is ImageFile.
                await PrepareArticleImageMappingsAsync(modelKeyMappings);
                return await CreateChildrenAsync(synchronizedModel, view, GetMappingsByModelName("ImageFile", modelKeyMappings),
                    m => m.ShopifyPrimaryKey);
            case "PRODUCT":
                return await CreateChildrenAsync(synchronizedModel, view, GetMappingsByModelName("Product", modelKeyMappings),
                    m => m.ErpPrimaryKey);
            default:
                return false;
        }
    }

    private async Task PrepareArticleImageMappingsAsync(IModelKeyMapping[] modelKeyMappings)
    {
        // Grouping by shop means a preparation is selected, and the storage gate awaited, once per
        // shop. That shop's images are then prepared one at a time in sequence.
        foreach (var shopGroup in modelKeyMappings.GroupBy(x => x.ShopId))
        {
            var preparation = ArticleImagePreparationSelector.Select(_imagePreparations, shopGroup.Key);

            await ImageStorageGate.EnsureAvailableAsync(preparation, shopGroup.Key);
            _logger.LogDebug("Preparing article images for shop {ShopId} with '{Preparation}'.", shopGroup.Key,
                preparation.Name);

            foreach (var mapping in shopGroup)
            {
                await preparation.PrepareAsync(mapping.ShopId, mapping.ShopifyId);
            }
        }
    }

    /// <summary>
    /// Filters case-insensitively, so a Product call with mixed mappings handles only those whose
    /// ModelName is Product.
    /// </summary>
    private static IModelKeyMapping[] GetMappingsByModelName(string modelName,
        IModelKeyMapping[] modelKeyMappings) =>
        modelKeyMappings.Where(x => x.ModelName.Equals(modelName, StringComparison.OrdinalIgnoreCase)).ToArray();

    private async Task<bool> CreateChildrenAsync(
        Data.Context.Sdk.Model.SynchronizedModel synchronizedModel,
        Data.Core.Sdk.Contracts.Database.IView view,
        IModelKeyMapping[] modelKeyMappings,
        Func<IModelKeyMapping, PrimaryKey> primaryKeyResolver)
    {
        // Null or empty input counts as success. The method returns true whenever it completes, so
        // failures surface only as exceptions.
        if (modelKeyMappings.IsNullOrEmpty())
        {
            return true;
        }

        foreach (var modelKeyMapping in modelKeyMappings)
        {
            var primaryKey = primaryKeyResolver(modelKeyMapping);
            var productMediaKeys = await _productMediaContext.GetPossibleProductMediaAsync(primaryKey);
            // A null result from the media context is skipped, just like an empty one.
            if (productMediaKeys is not null)
            {
                foreach (var productMediaKey in productMediaKeys)
                {
                    await ChangeRequestContext.CreateChildrenChangeRequestsAsync(synchronizedModel,
                        productMediaKey, view.ViewName);
                }
            }
        }

        return true;
    }
}
