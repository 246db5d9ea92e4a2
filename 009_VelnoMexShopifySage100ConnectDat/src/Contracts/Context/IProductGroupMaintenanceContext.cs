using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// Staging path for the GUI's product-group maintenance (<c>Config.ProductVariantGroups</c>
/// and <c>Config.ProductVariantGroupMembers</c>). Reads serve the left list, the family
/// tree, and the member list.
/// </summary>
public interface IProductGroupMaintenanceContext
{
    /// <summary>
    /// The shops offered by the GUI's shop selector.
    /// </summary>
    Task<IReadOnlyList<ProductGroupShopOption>> GetShopsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// The groups of one mandant and mandant-local ShopId.
    /// </summary>
    Task<IReadOnlyList<ProductGroupListItem>> GetGroupsAsync(int mandant, short shopId, CancellationToken cancellationToken);

    Task<ProductGroupDetail?> GetGroupAsync(Guid groupUId, CancellationToken cancellationToken);

    /// <summary>
    /// Inserts a new group. Returns null when no group was created.
    /// </summary>
    Task<Guid?> CreateGroupAsync(int mandant, short shopId, CancellationToken cancellationToken);

    Task<ProductGroupWriteResult> DeleteGroupAsync(Guid groupUId, CancellationToken cancellationToken);

    Task<ProductGroupWriteResult> SetLeadArticleAsync(Guid groupUId, string articleNumber, CancellationToken cancellationToken);

    /// <summary>
    /// Renames the option at <paramref name="position"/> of the group.
    /// </summary>
    Task<ProductGroupWriteResult> SetOptionNameAsync(Guid groupUId, int position, string optionName, CancellationToken cancellationToken);

    /// <summary>
    /// Sets one member's value at one option position.
    /// </summary>
    Task<ProductGroupWriteResult> SetOptionValueAsync(Guid groupUId, string articleNumber, int variationId, int position, string optionValue, CancellationToken cancellationToken);

    Task<ProductGroupMemberPage> GetMembersAsync(Guid groupUId, string? search, int page, int pageSize, CancellationToken cancellationToken);

    Task<ProductGroupCandidatePage> GetCandidatesAsync(int mandant, short shopId, string? search, int page, int pageSize, CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductGroupCandidateRow>> GetLeadCandidatesAsync(Guid groupUId, string? search, CancellationToken cancellationToken);

    /// <summary>
    /// Adds members by article number.
    /// </summary>
    Task<ProductGroupWriteResult> AddMembersAsync(Guid groupUId, IReadOnlyCollection<string> articleNumbers, CancellationToken cancellationToken);

    Task<ProductGroupWriteResult> RemoveMembersAsync(Guid groupUId, IReadOnlyCollection<string> articleNumbers, CancellationToken cancellationToken);
}
