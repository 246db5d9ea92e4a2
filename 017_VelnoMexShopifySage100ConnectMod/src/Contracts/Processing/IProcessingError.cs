/*
 * Describes one recorded processing failure: which record it concerns on each side, what kind of
 * error, the message, and how often it was retried.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

public interface IProcessingError
{
    /// <summary>
    /// All members are init-only, so an instance stays fixed once created.
    /// </summary>
    Guid ProcessingErrorUId { get; init; }
    string? ErpPrimaryKey { get; init; }
    string? ShopifyId { get; init; }
    short? ShopId { get; init; }
    string? ModelName { get; init; }
    ProcessingErrorType ErrorType { get; init; }
    string Message { get; init; }
    /// <summary>
    /// Retries counts attempts, and LastRetry stays null until one happens.
    /// </summary>
    int Retries { get; init; }
    DateTime? LastRetry { get; init; }
    DateTime? CreatedAt { get; init; }
    CrudOperationType OperationType { get; init; }
    /// <summary>
    /// BulkId is a string while BulkOrderId is an int.
    /// </summary>
    string? BulkId { get; init; }
    int BulkOrderId { get; init; }
}
