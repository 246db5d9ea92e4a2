/*
 * Attribute that stores a property name given at construction, with default attribute usage.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;

public class JsonLinePropertyNameAttribute(string propertyName) : Attribute
{
    public string PropertyName { get; init; } = propertyName;
}
