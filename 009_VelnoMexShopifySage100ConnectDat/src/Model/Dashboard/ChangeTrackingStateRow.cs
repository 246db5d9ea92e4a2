/*
 * One model's change-tracking status: its processing state and description, backlog size, last
 * detected change and modification times, and an optional setup state.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;
public sealed class ChangeTrackingStateRow
{
    public string ModelName { get; init; } = string.Empty;
    public short ProcessingState { get; init; }
    public string? ProcessingDescription { get; init; }
    public long Backlog { get; init; }
    public DateTime? LastChangeDetectedAt { get; init; }
    public DateTime? ModifiedAt { get; init; }
    public short? SetupState { get; init; }
    public string? SetupDescription { get; init; }
}
