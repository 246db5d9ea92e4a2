/*
 * Bulk product upsert input identified only by its ID string.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Request;

public interface IBulkProductUpsertInput
{
    string Id { get; }
}
