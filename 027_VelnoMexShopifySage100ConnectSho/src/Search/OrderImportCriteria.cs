/*
 * The filter of the order import. ToSearchQuery renders it in the shop's order search syntax; the
 * grace period (CreatedBefore) is applied to the loaded orders by IsCreatedEarlyEnough, so orders it
 * defers can be counted.
 */
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Const;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search
{
    /// <summary>
    /// Null status or tag arrays become empty arrays, so the query building below never meets null.
    /// </summary>
    public sealed class OrderImportCriteria(
        string[] financialStatuses,
        string? fulfillmentStatus,
        bool excludeTestOrders,
        DateTime? createdBefore,
        string[] excludedTags,
        OrderReleaseGate? releaseGate)
    {
        /// <summary>
        /// Every financial status value the filter knows.
        /// </summary>
        public static readonly string[] AllFinancialStatuses =
            ["authorized", "expired", "paid", "partially_paid", "partially_refunded", "pending", "refunded", "voided"];

        public static readonly string[] AllFulfillmentStatuses =
            ["unfulfilled", "unshipped", "partial", "shipped", "fulfilled", "scheduled", "on_hold", "request_declined"];

        public string[] FinancialStatuses { get; } = financialStatuses ?? [];
        public string? FulfillmentStatus { get; } = fulfillmentStatus;
        public bool ExcludeTestOrders { get; } = excludeTestOrders;
        public DateTime? CreatedBefore { get; } = createdBefore;
        public string[] ExcludedTags { get; } = excludedTags ?? [];
        public OrderReleaseGate? ReleaseGate { get; } = releaseGate;

        /// <summary>
        /// The release tag alone decides, in place of the payment and fulfillment status filter.
        /// </summary>
        public bool IsReleaseTagOnly => ReleaseGate?.ReplacesOtherFilters == true;

        /// <summary>
        /// Copy that drops only the fulfillment status; the arrays and the release gate are shared
        /// with this instance, not copied.
        /// </summary>
        public OrderImportCriteria WithoutFulfillmentStatus() =>
            new(FinancialStatuses, null, ExcludeTestOrders, CreatedBefore, ExcludedTags, ReleaseGate);

        /// <summary>
        /// Returns true when there is no cutoff or no creation date. Otherwise both values are
        /// compared in UTC; ToUniversalTime treats a DateTime of Unspecified kind as local time.
        /// Example: a cutoff of 10:00 UTC admits an order created at 10:00 UTC and defers one
        /// created at 10:01 UTC.
        /// </summary>
        public bool IsCreatedEarlyEnough(DateTime? createdAt) =>
            CreatedBefore is null || createdAt is null || createdAt.Value.ToUniversalTime() <= CreatedBefore.Value.ToUniversalTime();

        /// <summary>
        /// Example: statuses ["paid", "authorized"], fulfillment "unfulfilled", no release gate,
        /// test orders excluded and no extra tags give "(financial_status:paid OR
        /// financial_status:authorized) AND fulfillment_status:unfulfilled AND test:false AND
        /// -tag:" followed by the quoted ImportedOrderTag.
        /// </summary>
        public string ToSearchQuery()
        {
            var parts = new List<string>();

            if (!IsReleaseTagOnly)
            {
                if (FinancialStatuses.Length > 0)
                {
                    parts.Add("(" + string.Join(" OR ", FinancialStatuses.Select(x => "financial_status:" + x)) + ")");
                }

                if (!string.IsNullOrWhiteSpace(FulfillmentStatus))
                {
                    parts.Add("fulfillment_status:" + FulfillmentStatus);
                }
            }

            if (ReleaseGate is not null)
            {
                parts.Add("tag:" + Quote(ReleaseGate.Tag));
            }

            if (ExcludeTestOrders)
            {
                parts.Add("test:false");
            }

            // The imported-order tag is always excluded and comes first. Duplicates, including the
            // same tag in different case, are emitted once.
            foreach (var tag in ExcludedTags.Prepend(OrderConstants.ImportedOrderTag).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                parts.Add("-tag:" + Quote(tag));
            }

            return string.Join(" AND ", parts);
        }

        /// <summary>
        /// Escapes backslashes first, then single quotes, so an added escape is not doubled.
        /// Example: O'Brien becomes 'O\'Brien'.
        /// </summary>
        private static string Quote(string value) => "'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
    }
}
