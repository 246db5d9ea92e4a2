namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

/// <summary>
/// Represents property metadata for a model (entity/table).
/// </summary>
/// <param name="ModelName">Name of the database table. e.g. "ARCUS_TBL".</param>
/// <param name="PropertyName">Name of the model property. e.g. "CustName_1"</param>
/// <param name="DataType">Data type of the model property.</param>
/// <param name="IsNullable">Indicates whether this property is nullable.</param>
/// <param name="IsRequired">Indicates whether this property is required.</param>
public record ModelProperty(string ModelName, string PropertyName, Type DataType, bool IsNullable, bool IsRequired);
