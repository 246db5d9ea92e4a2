/*
 * Immutable record mapping one model property to one table column; specs with identical values
 * compare equal.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;

public sealed record SingleSourceMappingSpec(string ModelName, string PropertyName, string TableName, string ColumnName, string? AdditionalPrimaryKeyOfficeLine = null);
