/*
 * Names the four ways a bulk query run can end. Each member has an explicit number, so reordering
 * them leaves the numbers unchanged.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

public enum BulkQueryOutcomeKind
{
    Completed = 0,
    SkippedForeignOperation = 1,
    Failed = 2,
    TimedOut = 3,
}
