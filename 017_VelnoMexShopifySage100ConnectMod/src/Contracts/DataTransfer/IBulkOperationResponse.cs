/*
 * Outcome for one line of bulk results, with its line number and error text.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface IBulkOperationResponse
{
    bool Success { get; }
    string ModelName { get; }
    int LineNumber { get; init; }
    string GetErrorMessage();
    object? GetData();
}

/// <summary>
/// Adds a typed, nullable Data for class payloads; the base interface reaches the payload only as
/// object.
/// </summary>
public interface IBulkOperationResponse<TModel>: IBulkOperationResponse
    where TModel : class
{
    TModel? Data { get; init; }
}
