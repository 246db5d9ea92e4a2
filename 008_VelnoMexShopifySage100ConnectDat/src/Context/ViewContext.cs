/*
 * Checks whether the database view for a sync model exists. The model name is mapped to a base
 * view name, swapped for any registered override, then looked up in INFORMATION_SCHEMA.VIEWS
 * through GetFirstResultAsync. EnsureViewExistsAsync builds on GetViewAsync to turn a missing view
 * into an exception.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class ViewContext(
    IDatabaseContext databaseContext,
    IPrimaryKeyManager primaryKeyManager,
    IViewOverrideRegistry viewOverrideRegistry,
    IQueryBuilderFactory queryBuilderFactory)
    : Sdk.Context.DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), IViewContext
{
    private readonly IViewOverrideRegistry _viewOverrideRegistry = viewOverrideRegistry;

    public async Task<IView> GetViewAsync(string modelName)
    {
        var baseViewName = TableNames.SyncTables.GetViewName(modelName);
        // The resolved override name, not the base name, is both queried and stored in the
        // returned View.
        var viewName = _viewOverrideRegistry.ResolveEffectiveViewName(baseViewName);

        var selectSql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = @viewName";

        var result = await GetFirstResultAsync<string>(selectSql, new { viewName });

        // A null, empty or whitespace result is treated as no such view and yields null.
        return string.IsNullOrWhiteSpace(result) ? null : new View(viewName);
    }

    public async Task EnsureViewExistsAsync(string modelName)
    {
        var entity = await GetViewAsync(modelName);

        if (entity is null)
            throw new InvalidOperationException("View for model does not exist: '" + modelName + "'!");
    }
}
