using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Cross model dependency processor: product variant option value changes change the option
/// names and values of an existing product.
///
/// A variant option change does not carry an article or shop assignment itself, so it is
/// queued under its own pseudo model (ErpVariantOption). The changed options are resolved to
/// their articles, each of which is converted into one 'Product' change request for every
/// shop of the article's mandant, and the 'Product' queue is cleaned up afterwards.
/// </summary>
public class VariantOptionQueueProcessor
    : BaseModelProcessor,
      IModelChangeQueueProcessor
{
    internal const string PseudoModelName = "ErpVariantOption";
    internal const string TargetModelName = "Product";

    private readonly IShopContext _shopContext;
    private readonly IVariantOptionContext _variantOptionContext;

    public VariantOptionQueueProcessor(
        IViewContext viewContext,
        IShopContext shopContext,
        IChangeRequestContext changeRequestContext,
        IChangeTrackingManager changeTrackingManager,
        IVariantOptionContext variantOptionContext,
        IConfigurationDataProvider configurationDataProvider)
        : base(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider)
    {
        _variantOptionContext = variantOptionContext;
        _shopContext = shopContext;
    }

    public override short Priority
    {
        get
        {
            return 1;
        }
    }

    public override string ModelName
    {
        get
        {
            return PseudoModelName;
        }
    }

    bool IModelChangeQueueProcessor.CanProcess(string modelName)
    {
        return modelName.Equals(PseudoModelName, StringComparison.OrdinalIgnoreCase);
    }

    async Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
    {
        Model.Sdk.Database.ChangeTracking? changeTracking = await ChangeTrackingManager.GetChangeTrackingAsync(PseudoModelName);

        if (changeTracking is null)
        {
            throw new InvalidOperationException("No change tracking found for '" + PseudoModelName + "'!");
        }

        ErpPrimaryKey[] articles = await _variantOptionContext.GetArticlesForChangedOptionsAsync(
            changeTracking.TargetChangeTrackingVersion,
            changeTracking.LastChangeTrackingVersion);

        if (articles.Length == 0)
        {
            return;
        }

        Data.Context.Sdk.Contracts.Model.IShop[] shops = await _shopContext.GetShopsAsync();

        foreach (ErpPrimaryKey article in articles)
        {
            int mandant = ReadMandant(article);

            foreach (Data.Context.Sdk.Contracts.Model.IShop shop in shops.Where(x => x.Mandant == mandant))
            {
                await ChangeRequestContext.CreateChildChangeRequestAsync(shop.ShopId, TargetModelName, article);
            }
        }

        await ChangeRequestContext.CleanupQueueAsync(TargetModelName);
    }

    private static int ReadMandant(IReadOnlyDictionary<string, object?> article)
    {
        if (!article.TryGetValue("Mandant", out object? mandant) || mandant is null or DBNull)
        {
            throw new InvalidOperationException("A variant option change resolved to an article without a Mandant - the 'Product' change request could not be assigned to a shop.");
        }

        return Convert.ToInt32(mandant);
    }
}
