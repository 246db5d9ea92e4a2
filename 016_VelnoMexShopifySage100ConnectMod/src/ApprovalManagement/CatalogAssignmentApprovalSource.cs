/*
 * Answers and copies shop approvals for article records through catalog assignments. Both methods
 * need an int "mandant" and a non-blank article number from the ERP key, and they give up quietly
 * when either is missing: the read returns an empty array and the copy does nothing. Otherwise the
 * pair goes to the article catalog context, which reads the released shop ids or copies one shop's
 * assignments from the template article to the target article.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;

internal class CatalogAssignmentApprovalSource : IApprovalSource
{
    /// <summary>
    /// CompositeApprovalSource tests for this same literal to decide which keys are routed here.
    /// </summary>
    private const string ArticleKey = "artikelnummer";

    private readonly IArticleCatalogContext _articleCatalogContext;

    public CatalogAssignmentApprovalSource(IArticleCatalogContext articleCatalogContext)
    {
        _articleCatalogContext = articleCatalogContext;
    }

    public async Task<short[]> GetApprovedShopIdsAsync(string rootModelName, ErpPrimaryKey erpPrimaryKey)
    {
        if (!erpPrimaryKey.TryGetValue<int>("mandant", out var mandant))
            return [];

        var articleNumber = GetArticleNumber(erpPrimaryKey);

        if (articleNumber == null)
            return [];

        return await _articleCatalogContext.GetReleasedShopIdsAsync(mandant, articleNumber);
    }

    public async Task ApproveLikeAsync(string rootModelName, short shopId, ErpPrimaryKey target,
        ErpPrimaryKey template)
    {
        if (!target.TryGetValue<int>("mandant", out var mandant))
            return;

        // Both article numbers are resolved before either is checked, so a missing or blank value
        // on the target or the template cancels the copy.
        var targetArticleNumber = GetArticleNumber(target);
        var templateArticleNumber = GetArticleNumber(template);

        if (targetArticleNumber == null || templateArticleNumber == null)
            return;

        await _articleCatalogContext.CopyAssignmentsAsync(mandant, shopId, templateArticleNumber, targetArticleNumber);
    }

    /// <summary>
    /// Returns null when the key is absent, is not a string, or holds only whitespace, so " "
    /// counts as no article number.
    /// </summary>
    private static string? GetArticleNumber(ErpPrimaryKey erpPrimaryKey)
    {
        if (!erpPrimaryKey.TryGetValue<string>(ArticleKey, out var articleNumber) ||
            string.IsNullOrWhiteSpace(articleNumber))
        {
            return null;
        }

        return articleNumber;
    }
}
