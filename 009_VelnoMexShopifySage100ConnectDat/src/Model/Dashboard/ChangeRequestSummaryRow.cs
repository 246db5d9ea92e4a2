/*
 * One grouped count of change requests per model, processing state and operation type, with the
 * oldest creation time.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;
public sealed class ChangeRequestSummaryRow
{
    public string ModelName { get; init; } = string.Empty;
    public short ProcessingState { get; init; }
    public short OperationType { get; init; }
    public int Count { get; init; }
    public DateTime? OldestCreatedAt { get; init; }
}
