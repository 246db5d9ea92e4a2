/*
 * Value record that ties one model property to one table column and is exposed through the
 * ISingleSourceMapping contract.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using System.ComponentModel.DataAnnotations.Schema;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

/// <summary>
/// Equality compares all five values; callers may omit the last argument, which then stays null.
/// </summary>
public record SingleSourceMapping(
    string ModelName,
    string PropertyName,
    string TableName,
    string ColumnName,
    string? AdditionalPrimaryKeyOfficeLine = null) : ISingleSourceMapping;
