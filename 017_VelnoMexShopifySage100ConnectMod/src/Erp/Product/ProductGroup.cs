/*
 * Models product groups read from the SC_vwData_ProductGroup view, where one row shape holds both
 * header-row fields (title, SEO, status, option axis names) and member-row fields (member article,
 * sort order, option values, variant ID). ProductGroupContainer gathers one group's header data
 * for a shop, together with its members and any defects. ProductGroupMember pairs a member row
 * with the ProductVariant it belongs to. At most three option axes exist.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

[Table("SC_vwData_ProductGroup")]
public class ProductGroup : ShopifyBaseModel, IErpEntity
{
    [Column("Artikelnummer")]
    public required string Artikelnummer { get; init; }

    [Column("AuspraegungId")]
    public int AuspraegungId { get; init; }

    [Column("GroupUId")]
    public Guid GroupUId { get; init; }

    [Column("Mandant")]
    public int Mandant { get; init; }

    /// <summary>
    /// Exposes the inherited Id under this name, and is kept out of both column mapping and JSON
    /// lines.
    /// </summary>
    [ColumnIgnore]
    [JsonLineIgnore]
    public string? ShopifyId => Id;

    // Header-row attributes
    [Column("Title")]
    public string? Title { get; init; }

    [Column("DescriptionHtml")]
    public string? DescriptionHtml { get; init; }

    [Column("Vendor")]
    public string? Vendor { get; init; }

    [Column("SeoTitle")]
    public string? SeoTitle { get; init; }

    [Column("SeoDescription")]
    public string? SeoDescription { get; init; }

    [Column("Status")]
    public string? Status { get; init; }

    [Column("Option1Name")]
    public string? Option1Name { get; init; }

    [Column("Option2Name")]
    public string? Option2Name { get; init; }

    [Column("Option3Name")]
    public string? Option3Name { get; init; }

    // Member-row attributes
    [Column("MemberArtikelnummer")]
    public string? MemberArtikelnummer { get; init; }

    /// <summary>
    /// Nullable, unlike AuspraegungId, as is every member-row field in this class.
    /// </summary>
    [Column("MemberAuspraegungId")]
    public int? MemberAuspraegungId { get; init; }

    [Column("MemberSortOrder")]
    public int? MemberSortOrder { get; init; }

    /// <summary>
    /// Value slots 1 to 3 correspond to Option1Name to Option3Name on the header fields.
    /// </summary>
    [Column("Option1Value")]
    public string? Option1Value { get; init; }

    [Column("Option2Value")]
    public string? Option2Value { get; init; }

    [Column("Option3Value")]
    public string? Option3Value { get; init; }

    /// <summary>
    /// Shopify variant ID corresponding to this member.
    /// </summary>
    [Column("MemberVariantId")]
    public string? MemberVariantId { get; init; }
}

public class ProductGroupContainer
{
    public required string Artikelnummer { get; init; }
    public required Guid GroupUId { get; init; }
    public required int Mandant { get; init; }

    public required short ShopId { get; init; }
    public string? ShopifyProductId { get; init; }

    public required string Title { get; init; }
    public string? DescriptionHtml { get; init; }
    public string? Vendor { get; init; }
    public string? SeoTitle { get; init; }
    public string? SeoDescription { get; init; }
    public string? Status { get; init; }

    /// <summary>
    /// Axis labels, e.g. ["Color", "Size", "Material"] with null/empty entries for unused axes.
    /// </summary>
    public required string?[] OptionNames { get; init; }

    /// <summary>
    /// Required, so a container always has a members array, which may be empty.
    /// </summary>
    public required ProductGroupMember[] Members { get; init; }
    public required string[] Defects { get; init; }
}

public class ProductGroupMember
{
    public required ProductGroup GroupRow { get; init; }
    public required ProductVariant Variant { get; init; }

    /// <summary>
    /// Falls back to an empty string when the row has no member article number, so callers always
    /// get a non-null value.
    /// </summary>
    public string Artikelnummer => GroupRow.MemberArtikelnummer ?? string.Empty;
    /// <summary>
    /// Builds a new three-element array on each access, in the same axis order as OptionNames.
    /// Entries for unused axes stay null.
    /// </summary>
    public string?[] OptionValues => [GroupRow.Option1Value, GroupRow.Option2Value, GroupRow.Option3Value];
}
