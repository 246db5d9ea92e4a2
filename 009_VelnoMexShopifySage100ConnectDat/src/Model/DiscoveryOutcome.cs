using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// Returned by <see cref="SageEntityContext.RunCatalogDiscoveryAsync"/> — not an exception, because
/// vanished/claimed entities are an expected, operator-actionable consequence of a healthy audit
/// (operator deleted one in Sage) rather than a failure.
/// </summary>
public record DiscoveryOutcome(
    IReadOnlyList<string> VanishedManagedKeys,
    IReadOnlyList<string> ConcurrentlyClaimedKeys);
