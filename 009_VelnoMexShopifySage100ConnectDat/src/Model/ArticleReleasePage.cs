/*
 * Pairs one page of ArticleReleaseRow items with a separate Total count.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

public sealed record ArticleReleasePage(
    IReadOnlyList<ArticleReleaseRow> Items,
    int Total
);
