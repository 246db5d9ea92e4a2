/*
 * One name/value pair sent along with a staged upload.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;

public interface IStagedUploadParameter
{
    string Name { get; }
    string Value { get; }
}
