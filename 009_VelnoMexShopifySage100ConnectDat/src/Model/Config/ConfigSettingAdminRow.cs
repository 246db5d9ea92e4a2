using System.ComponentModel.DataAnnotations.Schema;
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Projection of one <c>SC_Config_Settings</c> row for the admin Config page.
/// Column aliases match the model property names, so Dapper fills them without a per-property mapper.
/// </summary>
[Table("SC_Config_Settings")]
public sealed class ConfigSettingAdminRow
{
    /// <summary>The per-shop partition column.</summary>
    public short ShopId { get; init; }

    /// <summary>Part of the logical key together with <see cref="ShopId"/>.</summary>
    public int Id { get; init; }

    [Column("Group")]
    public string Group { get; init; } = string.Empty;

    public string Category { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// The value to show.
    /// </summary>
    public string? Value { get; init; }

    public int Type { get; init; }

    public string? Description { get; init; }
    public string? Source { get; init; }
}
