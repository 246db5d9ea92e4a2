namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model.Query;

/// <summary>
/// The value of one model property, read for a query parameter.
/// </summary>
public record PropertyValue(string PropertyName, object? Value);
