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
/// Validates children for <see cref="VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.Model.Sml.ValueModelName"/> and creates a change request for all according child models (dependencies).
/// </summary>
/// <remarks>
/// If a value's parent characteristic is changed, it <see href="{docsPath}/sage-notes/entity-mapping/smartlistmapping/please-dont-move">stays behind</see> - this provider
/// re-transfers the value under its new characteristic.<br />
/// Values are only children - when creating or deleting, the change should come from a change record; a value itself must not be deleted.<br />
/// Parent changes are handled by <see href="{docsPath}/status/changetracking">change tracking detection</see> via the foreign keys of the <see href="{docsPath}/sage-notes/entity-mapping/smartlistmapping">link table</see>!
/// </remarks>
public class SmlValueChildObjectProvider(
    IViewContext viewContext,
    IChangeRequestContext changeRequestContext,
    IConfigurationDataProvider configurationDataProvider,
    ISmlContext smlContext
) : BaseChildObjectProvider(viewContext, changeRequestContext, configurationDataProvider)
{
    /// <inheritdoc />
    /// <remarks>The <see cref="ModelName"/> of this provider.</remarks>
    public override string ModelName => "SmlValue";
    /// <inheritdoc />
    public override HashSet<string> ParentModelNames => new(["SmlCharacteristic"], StringComparer.OrdinalIgnoreCase);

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
            // its parent characteristic changed - re-transfer all values under the new characteristic
            var keys = await smlContext.GetValueKeysForCharacteristicAsync(mapping.ShopifyId, mapping.ShopId);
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
