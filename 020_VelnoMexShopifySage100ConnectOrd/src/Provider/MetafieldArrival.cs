namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

/// <summary>
/// One staging-read result: whether a metafield arrived for a
/// <c>(SourceKind, Key)</c> pairing.
/// </summary>
internal sealed record MetafieldArrival(string SourceKind, string Key, bool Arrived);
