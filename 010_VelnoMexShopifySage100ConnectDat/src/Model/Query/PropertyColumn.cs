using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model.Query;

/// <summary>
/// A model property and the column it maps to: the name of its [Column] attribute, else the property name.
/// </summary>
public record PropertyColumn(PropertyInfo Property, string ColumnName);
