/*
 * Property-only attribute that stores a name fixed at construction; Inherited = true lets
 * inherited attribute lookups on derived members find it.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class SyncFieldAttribute : Attribute
{
    public SyncFieldAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}
