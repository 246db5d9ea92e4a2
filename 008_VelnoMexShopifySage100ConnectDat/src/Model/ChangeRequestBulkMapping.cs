/*
 * Row shape for the bulk-mapping table, tying one change request and shop to a bulk id, a
 * processing state and a creation time.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

public class ChangeRequestBulkMapping : IChangeRequestBulkMapping {

    public required Guid ChangeRequestUId { get; init; }
    public short ShopId { get; init; }

    /// <summary>
    /// This property is settable because InsertAsync stamps the bulk id onto each mapping before
    /// writing.
    /// </summary>
    public string BulkId { get; set; }
    public ConnectivityProcessingState ProcessingState { get; set; }

    public DateTime CreatedAt { get; init; }
}
