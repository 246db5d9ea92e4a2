/*
 * Decides shop approval for non-article records from per-shop approval mappings held in
 * ShopObjectApprovalCache, which are keyed by model name and mandant. A mapping without a table
 * approves its shop with no further check. A mapping with a table defers to
 * IShopObjectApprovalContext, which reads or writes a flag column on the record identified by the
 * ERP key. The cache must be initialized before any call, because its lookups throw until then.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Cache;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.DataContext;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;

internal class FlagApprovalSource : IApprovalSource
{
    private readonly ShopObjectApprovalCache _shopObjectApprovalCache;
    private readonly IShopObjectApprovalContext _shopObjectApprovalContext;
    private readonly IConfigurationDataProvider _configurationDataProvider;
    
    public FlagApprovalSource(ShopObjectApprovalCache shopObjectApprovalCache, IShopObjectApprovalContext shopObjectApprovalContext,
        IConfigurationDataProvider configurationDataProvider)
    {
        _shopObjectApprovalCache = shopObjectApprovalCache;
        _shopObjectApprovalContext = shopObjectApprovalContext;
        _configurationDataProvider = configurationDataProvider;
    }

    public async Task<short[]> GetApprovedShopIdsAsync(string rootModelName, ErpPrimaryKey erpPrimaryKey)
    {
        if (!erpPrimaryKey.TryGetValue<int>("mandant", out var mandant))
            return [];
        
        // This lookup by rootModelName only gates the call: if it fails the result is empty, but
        // the mappings it finds are not used below.
        if (!_shopObjectApprovalCache.TryGetApprovalMapping(rootModelName, mandant, out var approvalMappings))
            return [];

        // The configured root model supplies ClassName, and the mappings stored under that class
        // name for the same mandant are the ones evaluated.
        var rootModel = _configurationDataProvider.GetRootModel(rootModelName);
        if (rootModel is null)
            return [];

        if (!_shopObjectApprovalCache.TryGetApprovalMapping(rootModel.ClassName, mandant, out var rootApprovalMappings))
            return [];

        var approvedShops = new List<short>();

        // Mappings are checked one after another, and each one with a table costs one awaited
        // query. Example: shop 1 with no table and shop 2 whose status check returns false give
        // [1].
        foreach (var approvalMapping in rootApprovalMappings!)
        {
            if (string.IsNullOrWhiteSpace(approvalMapping.Table))
            {
                // A blank table means the shop is approved for every record of this model and
                // mandant.
                approvedShops.Add(approvalMapping.ShopId);
                continue;
            }

            var approvalStatus = await _shopObjectApprovalContext.GetApprovalStatusAsync(approvalMapping.Table,
                approvalMapping.Column, rootModelName, erpPrimaryKey);

            if (approvalStatus)
            {
                approvedShops.Add(approvalMapping.ShopId);
            }
        }

        return approvedShops.ToArray();
    }

    /// <summary>
    /// Unlike the read path, this uses the mappings found under rootModelName directly and never
    /// reads template. The target's flag is set once for each mapping of the given shop that has a
    /// table.
    /// </summary>
    public async Task ApproveLikeAsync(string rootModelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template)
    {
        if (!target.TryGetValue<int>("mandant", out var mandant))
            return;

        if (!_shopObjectApprovalCache.TryGetApprovalMapping(rootModelName, mandant, out var approvalMappings))
            return;

        foreach (var approvalMapping in approvalMappings!)
        {
            // Several mappings for the same shop each issue their own update.
            if (approvalMapping.ShopId == shopId)
            {
                // We only set a status if a table is set in the mapping
                if (!string.IsNullOrWhiteSpace(approvalMapping.Table))
                    await _shopObjectApprovalContext.SetApprovalStatusAsync(approvalMapping.Table,
                        approvalMapping.Column, rootModelName, target);
            }
        }
    }
}
