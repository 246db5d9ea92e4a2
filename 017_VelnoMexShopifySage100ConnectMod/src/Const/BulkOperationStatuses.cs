/*
 * Holds the bulk operation status texts as constants and classifies a status string as pending or
 * not.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;

public static class BulkOperationStatuses
{
    public const string Canceled = "CANCELED";
    public const string Canceling = "CANCELING";
    public const string Completed = "COMPLETED";
    public const string Created = "CREATED";
    public const string Expired = "EXPIRED";
    public const string Failed = "FAILED";
    public const string Running = "RUNNING";

    /// <summary>
    /// Case-insensitive match against CREATED or RUNNING only; "running" gives true, while
    /// "CANCELING" or null gives false.
    /// </summary>
    public static bool IsPending(string status) =>
        Created.Equals(status, StringComparison.OrdinalIgnoreCase) ||
        Running.Equals(status, StringComparison.OrdinalIgnoreCase);
}
