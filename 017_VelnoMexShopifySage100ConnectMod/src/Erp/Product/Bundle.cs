/*
 * Maps rows of the SC_vwData_Bundle view to objects, each row carrying bundle-level columns
 * (title, description, vendor, SEO, status) beside Element-prefixed columns for a single component
 * with its quantity and sort position. BundleContainer groups such rows under one Artikelnummer,
 * Mandant and ShopId as its Components array. Id and ShopId come from ShopifyBaseModel.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

[Table("SC_vwData_Bundle")]
public class Bundle : ShopifyBaseModel, IErpEntity
{
    [Column("Mandant")]
    public int Mandant { get; init; }

    [Column("Artikelnummer")]
    public required string Artikelnummer { get; init; }

    /// <summary>
    /// Read-only alias of the inherited Id, computed on each read, so it has no setter and no
    /// column of its own.
    /// </summary>
    [ColumnIgnore]
    [JsonLineIgnore]
    public string ShopifyId => Id;

    [Column("Title")]
    public string Title { get; init; }

    [Column("DescriptionHtml")]
    public string DescriptionHtml { get; init; }

    [Column("Vendor")]
    public string Vendor { get; init; }

    [Column("SeoTitle")]
    public string SeoTitle { get; init; }

    [Column("SeoDescription")]
    public string SeoDescription { get; init; }

    [Column("Status")]
    public string Status { get; init; }

    /// <summary>
    /// Required like Artikelnummer, so every object initializer must set both; ElementAuspraegungId
    /// and Quantity fall back to 0 when left unset.
    /// </summary>
    [Column("ElementArtikelnummer")]
    public required string ElementArtikelnummer { get; init; }

    [Column("ElementAuspraegungId")]
    public int ElementAuspraegungId { get; init; }

    [Column("ElementProductId")]
    public string ElementProductId { get; init; }

    [Column("Quantity")]
    public decimal Quantity { get; init; }

    [Column("Sortierung")]
    public int Sortierung { get; init; }
}

/// <summary>
/// Input container for full bundle replacement.
/// </summary>
public class BundleContainer
{
    public required string          Artikelnummer   { get; init; }
    public required int             Mandant         { get; init; }
    public required short           ShopId          { get; init; }
    /// <summary>
    /// The only optional member here; every other member must appear in each object initializer.
    /// </summary>
    public          string          ShopifyProductId { get; init; }
    public required string          Title           { get; init; }
    public required Bundle[]        Components      { get; init; }
}
