/*
 * Maps rows of SC_vwData_SmlCharacteristic; CharacteristicId reads the MerkmalID column, the same
 * column name SmlValue and SmlProductAssignment use for their CharacteristicId. CategoryKlasse
 * shares its name with SmlCategory's Klasse column, with CategoryId beside it. ShopifyId returns
 * the inherited Id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

[Table("SC_vwData_SmlCharacteristic")]
public class SmlCharacteristic : ShopifyBaseModel, IErpEntity
{
    [Column("Mandant")]
    public int Mandant { get; init; }

    [Column("MerkmalID")]
    public int CharacteristicId { get; init; }

    [Column("CharacteristicKey")]
    public required string CharacteristicKey { get; init; }

    [Column("Handle")]
    public required string Handle { get; init; }

    [Column("Label")]
    public string Label { get; init; }

    [Column("Unit")]
    public string Unit { get; init; }

    [Column("ValueType")]
    public string ValueType { get; init; }

    /// <summary>
    /// A plain bool, so unlike SmlValue.ValueNumber it cannot hold a missing value; it reads false
    /// when unset.
    /// </summary>
    [Column("Active")]
    public bool Active { get; init; }

    [Column("SortOrder")]
    public int SortOrder { get; init; }

    [Column("CategoryId")]
    public string CategoryId { get; init; }

    [Column("CategoryKlasse")]
    public string CategoryKlasse { get; init; }

    [ColumnIgnore]
    [JsonLineIgnore]
    public string ShopifyId => Id;
}
