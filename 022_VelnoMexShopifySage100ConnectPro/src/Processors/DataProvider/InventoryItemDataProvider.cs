/*
 * Provides InventoryItem records for create and update operations. It lets the base provider load
 * them, then decides whether they can go ahead or must wait for the product model. Items that
 * already carry an Id pass through with the base result unchanged. New items wait on "Product",
 * unless every new item is a variant base row, in which case nothing is provided. No validator is
 * passed to the base.
 */
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class InventoryItemDataProvider : BaseModelDataProvider<InventoryItem>
{
    /// <summary>
    /// `new` hides the inherited Name. CanProvideAsync matches incoming class names against this
    /// value, ignoring case.
    /// </summary>
    private new const string Name = "InventoryItem";
    private const string ProductModelName = "Product";
    
    public InventoryItemDataProvider(IViewContext viewContext,
        IViewDataContext viewDataContext,
        IPrimaryKeyManager primaryKeyManager) : base(viewContext, null, viewDataContext, primaryKeyManager)
    {
    }
    
    protected override CrudOperationType[] SupportedOperationTypes =>
    [
        CrudOperationType.Update,
        CrudOperationType.Create,
    ];
    
    public override short Priority => 900;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation,
        SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals(Name, System.StringComparison.OrdinalIgnoreCase));
    }
    
    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation,
        SynchronizedModel model, short shopId)
    {
        var result = await base.ProvideModelsAsync(operation, model, shopId);

        if(result.Status != ModelProvisionStatus.Ready)
        {
            return result;
        }
        
        // Only items whose Id is null, empty or whitespace count as new. For example, Ids "", "42"
        // and null give two items, and the "42" item is ignored from here on.
        var inventoryItems = result.Objects
            .Select(x => x.Model)
            .OfType<InventoryItem>()
            .Where(inventoryItem => string.IsNullOrWhiteSpace(inventoryItem.Id))
            .ToArray();
        
        // no inventory items found that need to be synchronized,
        // so return models ready state,
        if(inventoryItems.Length == 0)
        {
            return result;
        }

        // This check must come after the length check. All returns true on an empty array, so
        // without that guard a result with no new items would wrongly become Empty. If any one new
        // item is not a variant base row, the method falls through to NotReady.
        var allInventoryItemsAreVariantBaseRows =
            inventoryItems.All(inventoryItem => inventoryItem.IsVariantBaseRow);

        if (allInventoryItemsAreVariantBaseRows)
        {
            return ModelProvisionResult.Empty();
        }
        
        // found inventory items that need to be synchronized,
        // so product-model must be ready in order to load inventory items
        return ModelProvisionResult.NotReady(ProductModelName);
    }
}
