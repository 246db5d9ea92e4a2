namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model.Media;

/// <summary>
/// Represents an ordered media ID entry for a product media selection. ONLY FOR INTERNAL USE.
/// </summary>
/// <param name="ProductId">The unique identifier for the product associated with the media order entry.</param>
/// <param name="MediaId">The unique identifier for the media item included in the product's media order.</param>
public sealed record ProductMediaOrderEntry(string ProductId, string MediaId);
