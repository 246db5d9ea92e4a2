namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Release;

/// <summary>
/// How articles are released; catalog assignment is the default.
/// </summary>
public enum ArticleReleaseMode
{
    CatalogAssignment,
    Flag
}
