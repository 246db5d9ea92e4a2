/*
 * Constant key names for logging metadata: ids of shop, user, language and service, request path
 * and method, message, exception details, exception and timestamp.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    public static class MetadataKeys
    {
        public const string MetadataKey_ShopId = "ShopId";
        public const string MetadataKey_UserId = "UserId";
        public const string MetadataKey_LanguageId = "LanguageId";
        public const string MetadataKey_ServiceId = "ServiceId";
        public const string MetadataKey_Header_Metadata = "Metadata";
        /// <summary>
        /// From here the stored keys differ from the member names, some containing spaces, so code
        /// must use the constants.
        /// </summary>
        public const string MetadataKey_RequestPath = "Requested URI";
        public const string MetadataKey_RequestMethod = "Request Method";
        public const string MetadataKey_Message = "Message";
        public const string MetadataKey_ExceptionDetails = "Exception Details";
        public const string MetadataKey_Exception = "Exception";
        public const string MetadataKey_Timestamp = "Timestamp";
    }
}
