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

    // Further names under which the admin UI's descriptors, form and converter use these kinds.
    Int = Integer,
    IntKey = Integer,
    IntegerKey = Integer,
    Number = Integer,
    StringKey = Text,
    Double = Decimal,
    Bool = Boolean,
    BoolYn = Boolean,
    Checkbox = Boolean,
    Flag = Boolean,
}

/// <summary>PK-basierter Edit vs. voller Spaltensatz als Tupel.</summary>
public enum ConfigRowIdentityMode
{
    PrimaryKey,
    FullTuple,

    // The admin UI's descriptors name the identity by the columns flagged as identity part.
    DeclaredIdentityColumns = PrimaryKey,
    BusinessKey = PrimaryKey,
    SurrogateId = PrimaryKey,
    Columns = PrimaryKey,
}

public enum ConfigWriteOutcome
{
    Success,
    NotFound,
    Ambiguous,
    SqlError,

    // Names under which the admin UI reads these outcomes.
    Ok = Success,
    Stale = NotFound,
    WriteFailed = SqlError,
    DatabaseError = SqlError,
}
