using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;

[Table("SC_vwData_CatalogPrice")]
public class CatalogPrice : ShopifyBaseModel, IErpEntity
{
    [JsonLineIgnore] [Column("Mandant")] public int Mandant { get; init; }

    [Column("Artikelnummer")] public required string Artikelnummer { get; init; }
    [Column("AuspraegungId")] public int AuspraegungId { get; init; }
    [Column("CatalogId")] public int CatalogId { get; init; }

    // the price list known to Shopify
    [Column("ShopifyPriceListId")] public required string ShopifyPriceListId { get; init; }

    // ISO currency the price list is denominated in
    [Column("CurrencyCode")] public string? CurrencyCode { get; init; }
    [Column("SageCurrencyCode")] public string? SageCurrencyCode { get; init; }

    // null when the catalog has no price for this variant
    [Column("Price")] public decimal? Price { get; init; }

    // neutral source values
    [Column("CompareAtPrice")] public decimal? CompareAtPrice { get; init; }
    [Column("DiscountRate")][JsonLineIgnore] public decimal? DiscountRate { get; init; }

    // row hash for change detection
    [ColumnIgnore][JsonLineIgnore] public string? ShopifyId => Id;
}
