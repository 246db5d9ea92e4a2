/*
 * Counts processing errors for each model and error type, with the time of the latest retry.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;
public sealed class ProcessingErrorSummaryRow
{
    public string ModelName { get; init; } = string.Empty;
    public int ErrorType { get; init; }
    public int Count { get; init; }
    public DateTime? LastRetry { get; init; }
}
