using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model
{
    public interface IModelKeyMapping
    {
        /// <summary>
        /// The ERPPrimaryKey is a simpleString where the semicolon is used as delimiter.
        /// The ERP system is separating it to multiple keys
        /// examples (MD1;2026;051;C341N00001)
        /// </summary>
        ErpPrimaryKey ErpPrimaryKey { get; }

        /// <summary>
        /// The Shopify Id, a gid containing the Shopify type and the key as a numeric integer value.
        /// The Id is returned after creation and allows an update request to proof if the event is a 
        /// creation or modification. It could also be used to run health checks on the external system
        /// </summary>
        string ShopifyId { get; }


        string ModelName { get; }

        short ShopId { get; }
        CrudOperationType OperationType { get; }

        ShopifyPrimaryKey ShopifyPrimaryKey { get; init; }

        object? BulkOperationResponse { get; init; }
    }
}
