/*
 * At startup, reads the distinct model names from the object-operations store, asks the model
 * analyzer for each model's properties and upserts those whose names are not yet stored for that
 * model. InitAsync drives the flow: it gets the model names first, then processes one model at a
 * time. Each write is awaited before the next one starts.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Analysis;

public class ModelPropertyProvider : IRunOnInit
{
    private readonly IModelAnalyzer _modelAnalyzer;
    private readonly IObjectPropertyContext _objectPropertyContext;
    private readonly IObjectOperationsContext _objectOperationsContext;

    public ModelPropertyProvider(IModelAnalyzer modelAnalyzer, IObjectPropertyContext objectPropertyContext, IObjectOperationsContext objectOperationsContext)
    {
        _objectOperationsContext = objectOperationsContext;
        _objectPropertyContext = objectPropertyContext;
        _modelAnalyzer = modelAnalyzer;
    }

    public async Task InitAsync(CancellationToken cancellationToken)
    {
        var modelNames = await GetModelNamesAsync();

        // A null or empty name list ends initialization without touching the property store.
        if (modelNames.IsNullOrEmpty())
        {
            return;
        }

        foreach (var modelName in modelNames)
        {
            await ProcessModelAsync(modelName);
        }
    }

    private async Task ProcessModelAsync(string modelName)
    {
        var existingModelProperties = await _objectPropertyContext.GetObjectPropertiesAsync(modelName);
        // Names compare case-insensitively, so an analyzed property "Sku" counts as present when
        // "SKU" is already stored, and it is not upserted again.
        var existingPropertiesNames = existingModelProperties.Select(x => x.PropertyName).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var missingModelProperties = _modelAnalyzer
            .GetModelProperties(modelName)
            .Where(p => !existingPropertiesNames.Contains(p.PropertyName))
            .ToArray();

        // When every analyzed property already exists, nothing is written for this model.
        if (missingModelProperties.IsNullOrEmpty())
        {
            return;
        }

        foreach (var modelProperty in missingModelProperties)
        {
            await UpsertModelPropertyAsync(modelProperty);
        }
    }

    private async Task UpsertModelPropertyAsync(ModelProperty modelProperty)
    {
        await _objectPropertyContext.UpsertObjectPropertyAsync(modelProperty);
    }

    private async Task<string[]> GetModelNamesAsync()
    {
        // GroupBy keeps one entry per ModelName with the default case-sensitive string comparison,
        // so "Order" and "order" would be processed as two models.
        return (await _objectOperationsContext.GetObjectOperationsAsync()).GroupBy(x => x.ModelName).Select(x => x.Key).ToArray();
    }
}
