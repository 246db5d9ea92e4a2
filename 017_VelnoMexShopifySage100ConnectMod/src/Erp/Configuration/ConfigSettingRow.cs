/*
 * Maps one row of the SC_Config_Settings table: a string value keyed by shop ID, group and name.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Configuration;

[Table("SC_Config_Settings")]
public class ConfigSettingRow
{
    public short ShopId { get; init; }
    [Column("Group")] public string? Group { get; init; }
    public string? Name { get; init; }
    public string? Value { get; init; }
}
