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
        CreateChildrenError = 7
    }
}
