using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IProductGroupContext
{
    /// <summary>
    /// The <c>Connectivity.ChangeRequests.ChangeRequestUId</c>s of every
    /// <paramref name="state"/>-row change to <paramref name="modelName"/> (a
    /// <c>ProductVariantGroup*</c> table) that has member queue rows.
    /// </summary>
    Task<IReadOnlyCollection<Guid>> GetGroupMemberChangeRequestGuidsAsync(
        string modelName,
        ConnectivityProcessingState state);

    /// <summary>
    /// Re-keys <paramref name="modelName"/>'s <paramref name="state"/>-row member queue rows
    /// from one member to its family's lead so one Shopify product is produced per family.
    /// </summary>
    Task<int> RekeyToGroupAsync(string modelName, ConnectivityProcessingState state);

    /// <summary>
    /// Every article number that is <b>currently</b> a family member.
    /// </summary>
    Task<IReadOnlySet<string>> GetMemberArticleNumbersAsync(short shopId);

    Task<IReadOnlySet<string>> GetLeadArticleNumbersAsync(short shopId);

    /// <summary>
    /// Force the shop's full key set onto the change trigger columns so the next processing
    /// pass recomputes the group artifact wholesale.
    /// </summary>
    Task<int> AdoptShopProductKeysAsync(short shopId);

    /// <summary>
    /// Every article in <paramref name="articleNumber"/>'s family — its lead and the
    /// other members — or empty for an article that is grouped with nothing.
    /// </summary>
    Task<IReadOnlySet<string>> GetGroupArticleNumbersAsync(short shopId, string articleNumber);
}
