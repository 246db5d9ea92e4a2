/*
 * Loads all shop-object approval mappings at startup and serves them from a frozen dictionary
 * keyed by model name plus mandant. InitAsync must complete before TryGetApprovalMapping is
 * called. A repeated InitAsync replaces the whole dictionary rather than changing it in place.
 */
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Cache;

internal class ShopObjectApprovalCache : IRunOnInit
{
    private readonly IShopObjectApprovalMappingContext _shopObjectApprovalMappingContext;
    private FrozenDictionary<ApprovalMappingKey, IShopObjectApprovalMapping[]>? _approvalMappings;

    public ShopObjectApprovalCache(
        IShopObjectApprovalMappingContext shopObjectApprovalMappingContext)
    {
        _shopObjectApprovalMappingContext = shopObjectApprovalMappingContext;
    }

    public async Task InitAsync(CancellationToken cancellationToken)
    {
        var approvalMappings = await _shopObjectApprovalMappingContext.GetObjectApprovalMappings();

        // Grouping gathers every mapping with the same model name and mandant into one array, in
        // the order the context returned them. Freezing spends time once at build for faster
        // lookups later.
        _approvalMappings = approvalMappings
            .GroupBy(x => new ApprovalMappingKey(x.ModelName, x.Mandant))
            .ToDictionary(k => k.Key, v => v.ToArray())
            .ToFrozenDictionary();
    }
    
    public bool TryGetApprovalMapping(string modelName, int mandant, [NotNullWhen(true)] out IShopObjectApprovalMapping[]? approvalMapping)
    {
        // A null dictionary means InitAsync has not run, so this throws instead of reporting a
        // miss.
        if (_approvalMappings is null)
            throw new InvalidOperationException("ShopObjectApprovalCache has not been initialized yet!");
        
        return _approvalMappings.TryGetValue(new ApprovalMappingKey(modelName, mandant), out approvalMapping);
    }
    
    /// <summary>
    /// Record-struct equality compares ModelName with ordinal, case-sensitive string equality and
    /// compares Mandant, so "A" and "a" are different keys.
    /// </summary>
    private readonly record struct ApprovalMappingKey(string ModelName, int Mandant);
}
