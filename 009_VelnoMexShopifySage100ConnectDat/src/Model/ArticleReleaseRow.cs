/*
 * Immutable row holding the Artikelnummer and Bezeichnung of one article.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

public sealed record ArticleReleaseRow(
    string Artikelnummer,
    string Bezeichnung
);
