/*
 * Says whether a bulk operation is a query or a mutation.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

public enum BulkOperationKind
{
    Query,
    Mutation
}
