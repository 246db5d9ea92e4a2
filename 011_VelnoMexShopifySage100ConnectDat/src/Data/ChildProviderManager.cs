/*
 * Sends a batch of model key mappings to the registered child object providers, either to collect
 * extra key mappings or to have the providers create child objects. Both public methods first ask
 * every provider, asynchronously, whether it handles the given model, operation and mappings. They
 * keep the providers that answer yes and run them in ascending Priority order. Each selected
 * provider gets only the mappings whose ModelName appears in its ParentModelNames. A provider that
 * throws is logged with the model, the operation and all ERP primary keys, and the remaining
 * providers still run.
 */
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Provider;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data;

internal class ChildProviderManager : IAdditionalModelKeyMappingProvider
{
    #region properties

    private readonly ILogger<ChildProviderManager> _logger;

    private readonly IChildObjectProvider[] _childObjectProviders;

    #endregion Properties

    #region constructors

    public ChildProviderManager(ILogger<ChildProviderManager> logger, IEnumerable<IChildObjectProvider>? childObjectProviders)
    {
        // A null provider sequence becomes an empty array, so both methods then find no candidate
        // providers and take their early return.
        _childObjectProviders = childObjectProviders?.ToArray() ?? [];
        _logger = logger;
    }

    #endregion Constructors

    #region public methods

    public async Task<IModelKeyMapping[]> ProvideAdditionalModelKeyMappingsAsync(string modelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
    {
        // Without input mappings no provider is even asked, and an empty array is returned.
        if (modelKeyMappings.IsNullOrEmpty())
        {
            return [];
        }

        // Providers are checked one by one and then sorted ascending, so priorities 5 and 1 run as
        // 1 then 5.
        var potentialProviders = await _childObjectProviders.ToAsyncEnumerable()
            .Where(async (p, _) => await p.CanProvideChildrenAsync(modelName, operationType, modelKeyMappings)).OrderBy(x => x.Priority).ToArrayAsync();

        if (potentialProviders.IsNullOrEmpty())
        {
            return [];
        }

        List<IModelKeyMapping> result = new List<IModelKeyMapping>();
        foreach (var childObjectProvider in potentialProviders)
        {
            try
            {
                // A provider whose parent models match none of the input still gets called, with
                // an empty array.
                var filteredModelKeyMappings = modelKeyMappings.Where(x => childObjectProvider.ParentModelNames.Contains(x.ModelName)).ToArray();
                var additionalModelKeyMappings = await childObjectProvider.ProvideAdditionalModelKeyMappingsAsync(modelName, operationType, filteredModelKeyMappings);

                if (additionalModelKeyMappings.IsNullOrEmpty())
                {
                    continue;
                }

                // Results from all providers are concatenated in priority order; duplicates across
                // providers are kept.
                result.AddRange(additionalModelKeyMappings);
            }
            catch (Exception ex)
            {
                // Affected items lists the keys of every input mapping, not just the filtered
                // subset this provider saw.
                var affectedItems = string.Join(", ", modelKeyMappings.Select(x => x.ErpPrimaryKey));
                var message = new System.Text.StringBuilder();
                message.AppendLine($"Unable to provide/create child objects for '{modelName}'!")
                    .AppendLine($"Provider '{childObjectProvider.GetType().FullName}' failed!")
                    .AppendLine($"OperationType: '{operationType}'!")
                    .AppendLine($"Affected items: {affectedItems}");
                _logger.LogError(ex, message.ToString());
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Unlike the mapping method, this one has no early check on empty input. It returns true when
    /// no provider applies, otherwise the AND of every provider's outcome.
    /// </summary>
    public async Task<bool> ProvideChildObjectsAsync(string modelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
    {
        var potentialProviders = await _childObjectProviders.ToAsyncEnumerable()
            .Where(async (p, _) => await p.CanProvideChildrenAsync(modelName, operationType, modelKeyMappings)).OrderBy(x => x.Priority).ToArrayAsync();

        if (potentialProviders.IsNullOrEmpty())
        {
            return true;
        }

        bool result = true;
        foreach (var childObjectProvider in potentialProviders)
        {
            try
            {
                var filteredModelKeyMappings = modelKeyMappings.Where(x=> childObjectProvider.ParentModelNames.Contains(x.ModelName)).ToArray();
                // With &=, one false makes the overall result false, but later providers still
                // run; for example, true, false, true gives false.
                result &= await childObjectProvider.CreateChildrenAsync(modelName, operationType, filteredModelKeyMappings);
            }
            catch (Exception ex)
            {
                var affectedItems = string.Join(", ", modelKeyMappings.Select(x => x.ErpPrimaryKey));
                var message = new System.Text.StringBuilder();
                message.AppendLine($"Unable to provide/create child objects for '{modelName}'!")
                    .AppendLine($"Provider '{childObjectProvider.GetType().FullName}' failed!")
                    .AppendLine($"OperationType: '{operationType}'!")
                    .AppendLine($"Affected items: {affectedItems}");
                _logger.LogError(ex, message.ToString());
                // A thrown exception counts as a failed provider, just like a false return.
                result = false;
            }
        }

        return result;
    }

    #endregion Public methods
}
