/*
 * Holds one failed Shopify order import for a shop: the step that failed, its details, how many
 * attempts were made, and when the failure was first and last seen.
 */
using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class OrderImportError
    {
        public Guid OrderImportErrorUId { get; set; }
        public short ShopId { get; set; }
        public string ShopifyOrderId { get; set; } = string.Empty;
        public string OrderName { get; set; }
        public string FailedStep { get; set; }
        public string Details { get; set; }
        public int AttemptCount { get; set; }
        public DateTime FirstSeenAt { get; set; }
        public DateTime LastSeenAt { get; set; }
    }
}
