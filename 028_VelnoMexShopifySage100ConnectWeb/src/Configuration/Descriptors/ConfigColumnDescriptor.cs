using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// Server-side description of one column of a configuration table. Holds lookup
/// keys and dependency references rather than concrete rows, so a descriptor can
/// be built before any database connection is opened.
/// </summary>
public sealed class ConfigColumnDescriptor
{
    public required string ColumnName { get; init; }
    public required string Caption { get; init; }
    public required ConfigColumnKind Kind { get; init; }

    public bool IsIdentityPart { get; init; }
    public bool IsEditable { get; init; }
    public bool IsNullable { get; init; }
    public bool IsConcurrencyToken { get; init; }
    public int MaxLength { get; init; }

    /// <summary>
    /// Key of the lookup that supplies this column's options, where it has one.
    /// </summary>
    public string? LookupKey { get; init; }

    /// <summary>
    /// Non-null when this column's options are filtered by another column on
    /// the same row.
    /// </summary>
    public string? DependsOnColumn { get; init; }

    /// <summary>
    /// Non-null when this column's options come from another configuration
    /// table.
    /// </summary>
    public string? LookupSourceTableKey { get; init; }

    /// <summary>
    /// Caption of the option that stands for an empty value.
    /// </summary>
    public string? NullOptionCaption { get; init; }

    /// <summary>
    /// Non-null where the administrator needs an explanation for a field.
    /// </summary>
    public string? Hint { get; init; }

    /// <summary>
    /// Non-null where a value has to take a particular shape, given as a
    /// regular expression, alongside <see cref="ValuePatternError"/> which
    /// says so to the administrator.
    /// </summary>
    public string? ValuePattern { get; init; }

    public string? ValuePatternError { get; init; }
}
