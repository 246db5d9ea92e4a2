/*
 * Classifies why processing a transfer failed or was held back, with None (0) meaning no error.
 * Every member has an explicit number, so its value does not depend on where it is declared or on
 * members added before it.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer
{
    public enum ProcessingErrorType
    {
        None = 0,
        Postponed = 1,
        DataValidation = 2,
        InternalError = 3,
        ApiError = 4,
        SystemError = 5,
        ExternalError = 6,
        CreateChildrenError = 7,
        Retry = 8,
        Error = 9,
        General = 10,
        Unknown = 11,
        Warning = 12,
        Validation = 13,
        ModelValidation = 14,
        DataError = 15,
        DataSource = 16,
        Configuration = 17,
        FileSystem = 18,
        BulkOperation = 19,
        ShopifyError = 20,
        ShopifyRequestFailed = 21,
        ApplicativeBusinessError = 22,
        CrudAction = 23,
        MaxRetriesExceeded = 24,
        TransferError = 25,
        SourceTransferObjectError = 26,
        SourceContentNotAvailable = 27
    }
}
