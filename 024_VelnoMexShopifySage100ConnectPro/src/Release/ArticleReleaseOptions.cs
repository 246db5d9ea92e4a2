/*
 * Carries the configurable article release mode, which defaults to catalog assignment.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Release;

public class ArticleReleaseOptions
{
    public const string SectionName = "ArticleRelease";

    public ArticleReleaseMode Mode { get; set; } = ArticleReleaseMode.CatalogAssignment;
}
