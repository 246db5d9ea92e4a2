/*
 * Maps rows of SC_vwData_SmlValue; ValueKey reads Auspraegung and CharacteristicId reads
 * MerkmalID. ValueType sits beside three typed value columns: ValueString, ValueNumber and
 * ValueDate.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

[Table("SC_vwData_SmlValue")]
public class SmlValue : ShopifyBaseModel, IErpEntity
{
    [Column("Mandant")]
    public int Mandant { get; init; }

    [Column("MerkmalID")]
    public int CharacteristicId { get; init; }

    [Column("Auspraegung")]
    public required string ValueKey { get; init; }

    [Column("Handle")]
    public required string Handle { get; init; }

    [Column("CharacteristicRefId")]
    public string CharacteristicRefId { get; init; }

    [Column("ValueType")]
    public string ValueType { get; init; }

    [Column("ValueString")]
    public string ValueString { get; init; }

    /// <summary>
    /// Nullable decimal, so a database NULL can map to null instead of 0; ValueDate stays a string
    /// and is not parsed here.
    /// </summary>
    [Column("ValueNumber")]
    public decimal? ValueNumber { get; init; }

    [Column("ValueDate")]
    public string ValueDate { get; init; }

    [ColumnIgnore]
    [JsonLineIgnore]
    public string ShopifyId => Id;
}
