/*
 * Upload target: its URL, resource URL, and form parameters.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;

public interface IStagedUploadTarget
{
    string Url { get; }
    string ResourceUrl { get; }
    IStagedUploadParameter[] Parameters { get; }
}
