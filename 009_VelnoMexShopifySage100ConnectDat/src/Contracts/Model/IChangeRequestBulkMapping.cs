/*
 * Links one change request and shop to a bulk; bulk id and processing state are settable, the
 * other fields init-only.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
public interface IChangeRequestBulkMapping
{
    Guid ChangeRequestUId { get; init; }
    short ShopId { get; init; }
    string BulkId { get; set; }
    ConnectivityProcessingState ProcessingState { get; set; }
    DateTime CreatedAt { get; init; }
}
