/*
 * Lists five pending states; NotPending is 0 and so is the default value.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

public enum PendingState
{
    NotPending = 0,
    PendingPrimaryKey = 1,
    PendingReference = 2,
    PendingRequiredData = 3,
    IgnoredNotFound = 4
}
