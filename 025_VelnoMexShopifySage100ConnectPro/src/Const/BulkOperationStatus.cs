/*
 * Holds the fixed upper-case status strings a bulk operation can report, so code can compare a
 * reported status against constants instead of literals.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Const
{
    public static class BulkOperationStatus
    {
        public const string Canceled = "CANCELED";
        public const string Canceling = "CANCELING";
        public const string Completed = "COMPLETED";
        public const string Created = "CREATED";
        public const string Expired = "EXPIRED";
        public const string Failed = "FAILED";
        public const string Running = "RUNNING";
    }
}
