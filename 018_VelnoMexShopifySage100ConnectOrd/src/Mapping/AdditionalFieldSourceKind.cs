namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    /// <summary>Where the value of an additional field mapping row is read from.</summary>
    public enum AdditionalFieldSourceKind
    {
        OrderProperty,
        OrderMetafield,
        CustomerMetafield,
        LineItemAttribute,
        Extension
    }

    /// <summary>What happens when an additional field mapping row cannot be written.</summary>
    public enum AdditionalFieldErrorBehaviour
    {
        Warn,
        Ignore,
        Fail
    }
}
