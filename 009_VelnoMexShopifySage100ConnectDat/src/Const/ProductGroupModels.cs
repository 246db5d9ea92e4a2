namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// Modellnamen der Produktgruppen- und Variantenebene.
public static class ProductGroupModels
{
    public const string GroupModelName = "ProductGroup";
    private const string ProductModelName = "Product";

    /// alle Modelle der Variantenebene
    public static readonly IReadOnlySet<string> VariantLevelModels =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ProductVariant", "InventoryItem", "InventoryStock", "CatalogPrice"
        };

    /// die Modelle der Variantenebene zusammen mit dem Produkt
    public static readonly IReadOnlySet<string> LeadArticleBlockedModels =
        VariantLevelModels.Concat([ProductModelName]).ToHashSet(StringComparer.OrdinalIgnoreCase);
}
