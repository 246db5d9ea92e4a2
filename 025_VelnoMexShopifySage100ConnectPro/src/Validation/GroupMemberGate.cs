using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Validation;

/// <summary>
/// Gate against product groups: a write for an article that is a member or the lead of a product group is
/// discarded after collection, unless its model is allowed for that role. The <see cref="GroupMemberGate"/>
/// carries no state across calls.
/// </summary>
internal class GroupMemberGate : IGroupMemberGate
{
    /// <summary>PrimaryKey column of an article write.</summary>
    private const string ArticleKey = @"Artikelnummer";
    /// <summary>The middleware model of product groups — its changes are group replications, not member writes.</summary>
    private const string GroupModelName = @"ProductGroup";

    private readonly Lazy<IProductGroupContext> _productGroupContext;
    private readonly Lazy<IChangeRequestContext> _changeRequestContext;
    private readonly ILogger<GroupMemberGate> _logger;

    public GroupMemberGate(
        Lazy<IProductGroupContext> productGroupContext,
        Lazy<IChangeRequestContext> changeRequestContext,
        ILogger<GroupMemberGate> logger)
    {
        _productGroupContext = productGroupContext;
        _changeRequestContext = changeRequestContext;
        _logger = logger;
    }

    public async Task<List<IConnectivityChangeRequest>> FilterAsync(List<IConnectivityChangeRequest> changeRequests)
    {
        if (changeRequests.Count == 0)
        {
            return changeRequests;
        }

        List<IConnectivityChangeRequest> blocked = new();
        foreach (IGrouping<short, IConnectivityChangeRequest> shopGroup in changeRequests.GroupBy(request => request.ShopId))
        {
            IConnectivityChangeRequest[] candidates = shopGroup
                // A ProductGroup replication is never blocked.
                .Where(request => !request.ModelName.Equals(GroupModelName, StringComparison.OrdinalIgnoreCase))
                .Where(request => TryGetArticleNumber(request, out _))
                .ToArray();
            if (candidates.Length == 0)
            {
                continue;
            }

            IReadOnlySet<string> members = await _productGroupContext.Value.GetMemberArticleNumbersAsync(shopGroup.Key);
            IReadOnlySet<string> leadArticles =
                await _productGroupContext.Value.GetLeadArticleNumbersAsync(shopGroup.Key);

            if (members.Count == 0 && leadArticles.Count == 0)
            {
                // A shop without product groups blocks nothing.
                continue;
            }

            blocked.AddRange(candidates.Where(request => IsBlocked(request, members, leadArticles)));
        }

        if (blocked.Count == 0)
        {
            return changeRequests;
        }

        await _changeRequestContext.Value.DiscardAsync(blocked.Select(request => request.Guid).ToArray());

        _logger.LogInformation(
            "{Count} abgeholte Änderungsanforderungen verworfen: die Artikel gehören zu einer Produktgruppe und werden nicht für sich übertragen. Betroffene Modelle: {Models}.",
            blocked.Count,
            string.Join(", ", blocked.Select(request => request.ModelName).Distinct()));

        HashSet<Guid> blockedGuids = blocked.Select(request => request.Guid).ToHashSet();
        return changeRequests.Where(request => !blockedGuids.Contains(request.Guid)).ToList();
    }

    private static bool IsBlocked(
        IConnectivityChangeRequest changeRequest,
        IReadOnlySet<string> members,
        IReadOnlySet<string> leadArticles)
    {
        if (!TryGetArticleNumber(changeRequest, out string articleNumber))
        {
            return false;
        }

        if (leadArticles.Contains(articleNumber))
        {
            return ProductGroupModels.LeadArticleBlockedModels.Contains(changeRequest.ModelName);
        }

        return members.Contains(articleNumber)
               && !ProductGroupModels.VariantLevelModels.Contains(changeRequest.ModelName);
    }

    /// <summary>
    /// The article number an article-level write is keyed on; a write without one matches no group member
    /// and falls through as not blocked.
    /// </summary>
    private static bool TryGetArticleNumber(IConnectivityChangeRequest changeRequest, out string articleNumber)
    {
        articleNumber = string.Empty;
        if (!changeRequest.PrimaryKey.TryGetValue(ArticleKey, out object? articleNumberValue))
        {
            return false;
        }

        articleNumber = articleNumberValue?.ToString() ?? string.Empty;
        return !string.IsNullOrWhiteSpace(articleNumber);
    }
}
