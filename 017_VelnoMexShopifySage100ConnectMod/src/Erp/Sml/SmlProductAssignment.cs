/*
 * Maps rows of SC_vwData_SmlProductAssignment; ArticleNumber reads the Zuordnung column and
 * ValueKey the Auspraegung column, the same column name SmlValue uses for its ValueKey.
 * SmlProductAssignmentContainer bundles one product's ArticleNumber, Mandant, ShopId, ProductId
 * and ValueGids into one input.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

[Table("SC_vwData_SmlProductAssignment")]
public class SmlProductAssignment : ShopifyBaseModel, IErpEntity
{
    [Column("Mandant")]
    public int Mandant { get; init; }

    [Column("Zuordnung")]
    public required string ArticleNumber { get; init; }

    [Column("ProductId")]
    public string ProductId { get; init; }

    [Column("ValueId")]
    public string ValueId { get; init; }

    [Column("MerkmalID")]
    public int CharacteristicId { get; init; }

    [Column("Auspraegung")]
    public string ValueKey { get; init; }

    [Column("SortOrder")]
    public int SortOrder { get; init; }

    [ColumnIgnore]
    [JsonLineIgnore]
    public string ShopifyId => Id;
}

/// <summary>
/// Input container for replacing all SML characteristic assignments of a product.
/// </summary>
public class SmlProductAssignmentContainer
{
    public required string ArticleNumber { get; init; }
    public required int    Mandant       { get; init; }
    public required short  ShopId        { get; init; }
    public required string ProductId     { get; init; }
    /// <summary>
    /// Required like every member here, so an initializer must supply an array, which may be empty;
    /// its length is not checked here.
    /// </summary>
    public required string[] ValueGids   { get; init; }
}
