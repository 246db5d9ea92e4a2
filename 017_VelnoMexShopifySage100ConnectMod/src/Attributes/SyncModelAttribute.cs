/*
 * Class-only attribute that stores a model name fixed at construction; Inherited = true lets
 * derived classes report it too.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class SyncModelAttribute : Attribute
{
    public SyncModelAttribute(string modelName)
    {
        ModelName = modelName;
    }

    public string ModelName { get; }
}
