using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Base;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

[Table("SC_vwData_ProductVariant")]
public class ProductVariant : ShopifyBaseModel, IErpEntity
{
    // is ignored in JSON serialization and deserialization
    [JsonLineIgnore] [Column("Mandant")] public int Mandant { get; init; }

    // row hash for change detection
    [ColumnIgnore] [JsonLineIgnore] public string? ShopifyId => Id;

    // the key value (base value)
    [Column("ProductId")] public required string ProductId { get; init; }
    // article/product name
    [Column("Title")] public string? ProductTitle { get; init; }

    // tell Shopify description
    [Column("DescriptionHtml")] public string? DescriptionHtml { get; init; } = null;

    // Status
    [Column("Status")] public required string Status { get; set; }
    [Column("Hersteller")] public string? Vendor { get; set; }

    // used by bulk operations to segregate variants
    [Column("Variante")] public string? VariationLabel { get; init; }

    // Basic variation info (welche einzelne Variante innerhalb der Product ID)
    [Column("Bezeichnung")] public string? VariationName { get; init; }
    [Column("AuspraegungId")] public int VariationId { get; init; }
    [Column("VariationRank1")] public int VariationOrder1 { get; init; }
    [Column("VariationRank2")] public int VariationOrder2 { get; init; }

    [Column("BezAuspraegung1")] public string? VariationName1 { get; init; }
    [Column("BezAuspraegung2")] public string? VariationName2 { get; init; }

    [Column("Auspraegung1")] public string? VariationDescription1 { get; init; }
    [Column("Auspraegung2")] public string? VariationDescription2 { get; init; }

    [Column("Price")] public decimal Price { get; set; }
    [Column("CompareAtPrice")] public decimal? CompareAtPrice { get; set; }
    [Column("Barcode")] public string? Barcode { get; set; }

    [Column("Sku")] public string? Sku { get; set; }

    [Column("InventoryTracked")] public bool InventoryTracked { get; set; }
    [Column("InventoryPolicy")] public string? InventoryPolicy { get; init; }

    [Column("Taxable")] public bool Taxable { get; set; }

    // shared among models (instead of written 2x)
    [ColumnIgnore] public ProductSeo? ProductSeo { get; set; }

    public string? CountryOfOrigin { get; init; }
    [Column("UnitPriceUnit")] public string? UnitPriceUnit { get; init; }
    [Column("UnitPriceQuantityValue")] public decimal? UnitPriceQuantityValue { get; init; }
    [Column("UnitPriceReferenceValue")] public decimal? UnitPriceReferenceValue { get; init; }

    [JsonLineIgnore] [Column("PriceUnit")] public int PriceUnit { get; init; }
    [JsonLineIgnore] [Column("Stuecklistentyp")] public int Stuecklistentyp { get; init; }

    // required by Shopify (until next API switch to locations)
    public required string LocationId { get; init; }

    // we do not always have/need this
    public string? InventoryId { get; init; }

    // to be used for data locator only (not needed for polling and sync)
    public int Quantity { get; init; }
    public bool Tracked { get; init; }
}

/// <summary>
/// Shopifys "ProductVariantSet" object
/// </summary>
public class ProductVariantContainer : BaseProduct
{
    public required ProductVariant[] Variants { get; init; }
    public required string VariationLabel { get; init; }

    public required ProductVariant BaseVariation { get; set; }

}

/// <summary>
/// Container for changes, to communicate via activity object
/// </summary>
public class ProductVariantUpdate : ShopifyBaseModel
{
    // only relevant & needed property by change detection
    public required string ProductId { get; init; }

    // data transfer attributes
    public string? Barcode { get; set; }
    public string? Title { get; set; }
    public decimal? CompareAtPrice { get; set; }

    // ignored, as its never saved but always calculated
    // only contains a value, if set by extension module with an external calculation
    [JsonLineIgnore] public decimal? DiscountRate { get; set; }

    public string? MediaSrc { get; set; }
    public decimal? Price { get; set; }
    public bool RequiresComponents { get; set; } = false;
    public bool ShowUnitPrice { get; set; }

    public string? UnitPriceUnit { get; set; }
    public decimal? UnitPriceQuantityValue { get; set; }
    public decimal? UnitPriceReferenceValue { get; set; }

    [JsonLineIgnore] public int PriceUnit { get; set;  }

    [JsonLineIgnore] public bool IsVariantBaseRow { get; set; } = false;

    public bool Taxable { get; set; }
    public string? TaxCode { get; set; }
    public string? Sku { get; set; }
    public bool InventoryTracked { get; set; }
    public string? CountryOfOrigin { get; set; }
    public string? InventoryPolicy { get; set; }

}
