/*
 * Returns the ERP keys of articles whose variant options changed between the current and the
 * latest change-tracking version.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IVariantOptionContext
{
    Task<ErpPrimaryKey[]> GetArticlesForChangedOptionsAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion);
}
