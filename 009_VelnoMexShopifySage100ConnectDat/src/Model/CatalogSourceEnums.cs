namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// ShopCatalogPriceRow.Origin / Variant.Origin / Product.Origin — wo ein Katalog-
/// Datensatz herkommt.
/// </summary>
public static class CatalogOrigin
{
    public const string Local = "Local";
    public const string Shopify = "Shopify";
}

public enum CatalogPriceRowState
{
    Transferable,
    VariantMissingInShop,
    PriceMissingInSage,
    VariantArticleBaseRow,
}
