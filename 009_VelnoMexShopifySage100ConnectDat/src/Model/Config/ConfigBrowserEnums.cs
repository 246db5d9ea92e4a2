/*
 * Enumerations for a config browser: value kinds of a column, how a row is identified, and the
 * possible results of a write.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

public enum ConfigColumnKind
{
    Text,
    Integer,
    Decimal,
    Money,
    Boolean,
    DateTime,
    Guid,
}

/// <summary>PK-basierter Edit vs. voller Spaltensatz als Tupel.</summary>
public enum ConfigRowIdentityMode
{
    PrimaryKey,
    FullTuple,
}

public enum ConfigWriteOutcome
{
    Success,
    NotFound,
    Ambiguous,
    SqlError,
}
