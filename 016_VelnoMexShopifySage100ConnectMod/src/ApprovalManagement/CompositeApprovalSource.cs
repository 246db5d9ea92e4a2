/*
 * Routes each approval call by the shape of the ERP key. Keys that contain "artikelnummer" go to
 * the catalog-assignment source, and all other keys go to the flag source. Only the presence of
 * the key is tested here, so a key holding a blank article number still reaches the catalog
 * source, which then returns nothing.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;

internal class CompositeApprovalSource : IApprovalSource
{
    private const string ArticleKey = "artikelnummer";

    private readonly CatalogAssignmentApprovalSource _catalogAssignmentApprovalSource;
    private readonly FlagApprovalSource _flagApprovalSource;

    public CompositeApprovalSource(
        CatalogAssignmentApprovalSource catalogAssignmentApprovalSource, FlagApprovalSource flagApprovalSource)
    {
        _catalogAssignmentApprovalSource = catalogAssignmentApprovalSource;
        _flagApprovalSource = flagApprovalSource;
    }

    public Task<short[]> GetApprovedShopIdsAsync(string rootModelName, ErpPrimaryKey erpPrimaryKey)
    {
        // The flag source is the fallback for every key without an article number.
        if (!erpPrimaryKey.ContainsKey(ArticleKey))
        {
            return _flagApprovalSource.GetApprovedShopIdsAsync(rootModelName, erpPrimaryKey);
        }

        return _catalogAssignmentApprovalSource.GetApprovedShopIdsAsync(rootModelName, erpPrimaryKey);
    }

    public Task ApproveLikeAsync(string rootModelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template)
    {
        // Routing looks at the target key only; the template is passed on as it is, whatever keys
        // it holds.
        if (!target.ContainsKey(ArticleKey))
        {
            return _flagApprovalSource.ApproveLikeAsync(rootModelName, shopId, target, template);
        }

        return _catalogAssignmentApprovalSource.ApproveLikeAsync(rootModelName, shopId, target, template);
    }
}
