/*
 * One row of SC_Config_Properties: a model property and its sync flags.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using System;
using System.Data;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

using static ObjectOperation;

public class ObjectProperty : IObjectProperty
{
    /// <summary>
    /// Reads through ObjectOperation.Read, so missing columns are tolerated the same way as for
    /// operations.
    /// </summary>
    public ObjectProperty(DataRow row)
    {
        ModelName = ConversionHelper.ToString(Read(row, "ModelName"));
        PropertyName = ConversionHelper.ToString(Read(row, "PropertyName"));
        Path = ConversionHelper.ToString(Read(row, "Path"));
        DataType = ConversionHelper.ToString(Read(row, "DataType"));
        Size = ConversionHelper.ToInt32(Read(row, "Size"));
        IsNullable = ConversionHelper.ToBoolean(Read(row, "IsNullable"));
        IsKey = ConversionHelper.ToBoolean(Read(row, "IsKey"));
        IsIdentity = ConversionHelper.ToBoolean(Read(row, "IsIdentity"));
        IsRequired = ConversionHelper.ToBoolean(Read(row, "IsRequired"));
        IsObsolete = ConversionHelper.ToBoolean(Read(row, "IsObsolete"));
        NoUpdate = ConversionHelper.ToBoolean(Read(row, "NoUpdate"));
        ShopifyRequired = ConversionHelper.ToBoolean(Read(row, "ShopifyRequired"));
        IsTruncationAllowed = ConversionHelper.ToBoolean(Read(row, "IsTruncationAllowed"));
        CreatedAt = ConversionHelper.ToDateTime(Read(row, "CreatedAt"));
        ModifiedAt = ConversionHelper.ToDateTime(Read(row, "ModifiedAt"));
    }

    public string ModelName { get; }
    public string PropertyName { get; }
    public string Path { get; }
    /// <summary>
    /// Returns PropertyName unchanged.
    /// </summary>
    public string PropertyNameFormatted => PropertyName;
    public string DataType { get; }
    /// <summary>
    /// Resolved again on every access: DataType is handed to Type.GetType, and a name it cannot
    /// resolve, such as a name without assembly qualification outside the core library and the
    /// calling assembly, yields DbType.Object; "System.Int32" resolves and goes on to
    /// ConversionHelper.ToDbType.
    /// </summary>
    public DbType DbType => Type.GetType(DataType) is { } type ? ConversionHelper.ToDbType(type) : DbType.Object;
    public int Size { get; }
    public bool IsNullable { get; }
    public bool IsKey { get; }
    public bool IsIdentity { get; }
    public bool IsRequired { get; }
    public bool IsObsolete { get; }
    public bool NoUpdate { get; }
    public bool ShopifyRequired { get; }
    public DateTime CreatedAt { get; }
    public DateTime ModifiedAt { get; }
    public bool IsTruncationAllowed { get; }

    /// <summary>
    /// Two properties are equal when their model and property names match, ignoring case; every
    /// other column is ignored, so rows that differ only in flags or size collapse to one in a set
    /// or dictionary.
    /// </summary>
    public bool Equals(IObjectProperty? other)
    {
        return other is not null
               && string.Equals(ModelName, other.ModelName, StringComparison.OrdinalIgnoreCase)
               && string.Equals(PropertyName, other.PropertyName, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object? obj) => Equals(obj as IObjectProperty);

    /// <summary>
    /// Lower-cases both names with the invariant culture so that names Equals treats as equal, such
    /// as "Sku" and "SKU", produce the same hash.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(ModelName?.ToLowerInvariant(), PropertyName?.ToLowerInvariant());
}
