/*
 * Immutable record of one transfer failure; all six members are required and init-only, so each
 * must be given at creation.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

public class DataTransferError
{
    public required Guid TransferErrorUId { get; init; }
    public required string ErpPrimaryKey { get; init; }
    public required string ModelName { get; init; }
    public required string ErrorMessage { get; init; }
    public required ProcessingErrorType ErrorType { get; init; }
    public required CrudOperationType OperationType { get; init; }
}
