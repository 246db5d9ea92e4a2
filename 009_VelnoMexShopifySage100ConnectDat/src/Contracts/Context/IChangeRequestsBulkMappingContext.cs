/*
 * Contract for saving and reading change-request mappings grouped under a bulk id, and for setting
 * one processing state across that bulk.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
public interface IChangeRequestsBulkMappingContext
{
    Task<IChangeRequestBulkMapping[]> GetByBulkIdAsync(string bulkId);
    Task<bool> InsertAsync(string bulkId, IChangeRequestBulkMapping[] mappings);
    Task<bool> UpdateStateAsync(string bulkId, ConnectivityProcessingState processingState);
}
