/*
 * Links a CatalogId to an Artikelnummer, with value-based record equality.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

public record CatalogArticleRef(
    int CatalogId,
    string Artikelnummer
);
