using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Validates children for <see cref="VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.Model.Sml.ProductAssignmentModelName"/> and creates a change request for all according child models (dependencies).
/// </summary>
/// <remarks>
/// A product assignment hangs below both its product and its <see href="{docsPath}/sage-notes/entity-mapping/smartlistmapping">value</see>: when either of them changes, the
/// assignment is re-transferred as well, so that a tag is added to or removed from a Shopify product.<br />
/// Assignments are only children - when creating or deleting, the change should come from a change record; an assignment itself must not be deleted.
/// </remarks>
public class SmlProductAssignmentChildObjectProvider(
    IViewContext viewContext,
    IChangeRequestContext changeRequestContext,
    IConfigurationDataProvider configurationDataProvider,
    ISmlContext smlContext
) : BaseChildObjectProvider(viewContext, changeRequestContext, configurationDataProvider)
{
    private const string ValueModelName = "SmlValue";
    private const string ProductModelName = "Product";
    
    /// <inheritdoc />
    /// <remarks>The <see cref="ModelName"/> of this provider.</remarks>
    public override string ModelName => "SmlProductAssignment";
    /// <inheritdoc />
    public override HashSet<string> ParentModelNames => new([ValueModelName, ProductModelName], StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public override async Task<bool> CreateChildrenAsync(
        string parentModelName,
        CrudOperationType operationType,
        IModelKeyMapping[]? modelKeyMappings)
    {
        var synchronizedModel = ConfigurationDataProvider.FindModel(ModelName);
        if (synchronizedModel == null)
        {
            return true;
        }
        var relevantMappings = GetRelevantMappings(modelKeyMappings);
        if (relevantMappings.IsNullOrEmpty())
        {
            return true;
        }
        var result = true;
        foreach(var mapping in relevantMappings)
        {
            if (string.IsNullOrWhiteSpace(mapping.ShopifyId))
            {
                continue;
            }
            // a value or a product changed - re-transfer all according assignments
            var keys = mapping.ModelName.Equals(ProductModelName, StringComparison.OrdinalIgnoreCase)
                ? await smlContext.GetAssignmentKeysForProductAsync(mapping.ShopifyId, mapping.ShopId)
                : await smlContext.GetAssignmentKeysForValueAsync(mapping.ShopifyId, mapping.ShopId);
            if (keys.IsNullOrEmpty())
            {
                continue;
            }
            foreach(var key in keys)
            {
                var createSuccessful = await ChangeRequestContext.CreateChildChangeRequestAsync(
                    mapping.ShopId,
                    synchronizedModel.ClassName,
                    key);
                result = result && createSuccessful;
            }
        }
        await ChangeRequestContext.CleanupQueueAsync(ModelName);
        return result;
    }
}
