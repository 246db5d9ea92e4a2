/*
 * Describes a manual job to run: its kind and requester, both empty by default, plus an optional
 * model name and shop.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;

public sealed class ManualJobRequest
{
    public string JobKind { get; init; } = string.Empty;

    public string RequestedBy { get; init; } = string.Empty;

    public string? ModelName { get; init; }

    public short? ShopId { get; init; }
}
