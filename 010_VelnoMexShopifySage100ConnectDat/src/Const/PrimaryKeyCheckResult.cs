/*
 * Three-way result of a primary key check; Valid has the implicit value 0 and so is the default.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

public enum PrimaryKeyCheckResult
{
    Valid,
    Vague,
    Invalid
}
