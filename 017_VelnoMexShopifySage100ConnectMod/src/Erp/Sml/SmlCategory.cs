/*
 * Maps rows of SC_vwData_SmlCategory to objects; the property CategoryKey reads the Klasse column,
 * and ShopifyId returns the inherited Id. CategoryKey and Handle are required, so object
 * initializers must set both.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

[Table("SC_vwData_SmlCategory")]
public class SmlCategory : ShopifyBaseModel, IErpEntity
{
    [Column("Mandant")]
    public int Mandant { get; init; }

    [Column("Klasse")]
    public required string CategoryKey { get; init; }

    [Column("Handle")]
    public required string Handle { get; init; }

    [Column("Name")]
    public string Name { get; init; }

    [Column("SortOrder")]
    public int SortOrder { get; init; }

    [ColumnIgnore]
    [JsonLineIgnore]
    public string ShopifyId => Id;
}
