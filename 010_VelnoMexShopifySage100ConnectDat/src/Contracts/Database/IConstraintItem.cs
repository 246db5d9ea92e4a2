/*
 * A negatable, cloneable constraint expression that renders to SQL, optionally table-qualified and
 * reduced; Reduce also has an overload taking a ref change flag.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IConstraintItem : ICloneable, IEquatable<IConstraintItem>
{
    int Length { get; }
    void Negate();

    string ToSqlConstraint(string? tableName = null,
        bool reduce = true);

    IConstraintItem Reduce();
    IConstraintItem Reduce(ref bool hasChanged);
}
