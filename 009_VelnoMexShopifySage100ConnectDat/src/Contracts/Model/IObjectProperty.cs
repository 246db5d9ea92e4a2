/*
 * Read-only metadata for one model property: path, formatted name, type as both string and DbType,
 * size, nullability, key and identity flags, update and truncation rules. It is equatable with
 * other IObjectProperty instances.
 */
using System;
using System.Data;
using System.Dynamic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IObjectProperty : IEquatable<IObjectProperty>
{
    string ModelName { get; }
    string PropertyName { get; }
    string Path { get; }
    string PropertyNameFormatted { get; }
    string DataType { get; }
    DbType DbType { get; }
    int Size { get; }
    bool IsNullable { get; }
    bool IsKey { get; }
    bool IsIdentity { get; }
    bool IsRequired { get; }
    bool IsObsolete { get; }

    bool NoUpdate { get; }
    bool ShopifyRequired { get; }

    DateTime CreatedAt { get; }
    DateTime ModifiedAt { get; }

    bool IsTruncationAllowed { get; }
}
