/*
 * Resolves the database view a model is read from. The default view name comes from the sync table
 * name lookup, and the override registry may then replace it with an effective name.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Provider;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Provider;

public class DefaultModelViewNameProvider : IModelViewNameProvider
{
    private readonly IViewOverrideRegistry _viewOverrideRegistry;

    public DefaultModelViewNameProvider(IViewOverrideRegistry viewOverrideRegistry)
    {
        _viewOverrideRegistry = viewOverrideRegistry;
    }

    public Task<string?> ProvideViewNameAsync(string modelName)
    {
        var viewName = TableNames.SyncTables.GetViewName(modelName);
        // Both lookups run synchronously, and the possibly null result is returned as an already
        // completed task.
        return Task.FromResult(_viewOverrideRegistry.ResolveEffectiveViewName(viewName));
    }
}
