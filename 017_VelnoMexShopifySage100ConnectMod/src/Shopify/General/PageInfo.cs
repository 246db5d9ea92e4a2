/*
 * Cursor paging state: whether more pages follow and where the last one ended.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

public class PageInfo
{
    public bool HasNextPage { get; init; }

    public string? EndCursor { get; init; }
}
