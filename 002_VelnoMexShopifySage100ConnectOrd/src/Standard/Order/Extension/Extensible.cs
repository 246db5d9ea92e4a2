namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension
{
    /// <summary>
    /// Base of every part of an order request that can carry additional values: named extensions,
    /// the line item's custom attributes and the metafields of the order and of its customer.
    /// </summary>
    public abstract class Extensible
    {
        public Extensions Extensions { get; set; } = new Extensions();

        public CustomExtensions CustomExtensions { get; set; } = new CustomExtensions();

        public IDictionary<string, string> OrderMetafields { get; set; }

        public IDictionary<string, string> CustomerMetafields { get; set; }
    }

    /// <summary>Named additional values of an order part.</summary>
    public class Extensions : Dictionary<string, object>
    {
    }

    /// <summary>Additional values the shop adds on its own, such as a line item's custom attributes.</summary>
    public class CustomExtensions : Extensions
    {
    }
}
