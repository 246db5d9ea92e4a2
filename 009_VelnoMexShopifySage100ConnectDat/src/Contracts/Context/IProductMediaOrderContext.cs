namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// The variant-media order register.
/// </summary>
public interface IProductMediaOrderContext
{
    /// <summary>
    /// The ordered media ids per product.
    /// </summary>
    Task<System.Collections.Generic.Dictionary<string, string[]>> GetOrderedMediaIdsAsync(
        short shopId,
        System.Collections.Generic.IReadOnlyCollection<string> productIds);
}
