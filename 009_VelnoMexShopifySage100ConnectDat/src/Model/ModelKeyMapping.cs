/*
 * Pairs an ERP primary key with a Shopify primary key for one model and CRUD operation,
 * implementing IModelKeyMapping. Both keys, ModelName and OperationType must be set at
 * initialization and cannot change afterwards.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// A primary-key mapping between an ERP row and its Shopify counterpart.
    /// </summary>
    public class ModelKeyMapping : IModelKeyMapping
    {
        /// <summary>The ERP side of the mapping.</summary>
        public required ErpPrimaryKey ErpPrimaryKey { get; init; }

        /// <summary>The Shopify side of the mapping.</summary>
        public required ShopifyPrimaryKey ShopifyPrimaryKey { get; init; }

        /// <summary>
        /// ShopifyId and ShopId are read from ShopifyPrimaryKey on every access rather than stored,
        /// so they always agree with it.
        /// </summary>
        public string ShopifyId => ShopifyPrimaryKey.ShopifyId;
        public short ShopId => ShopifyPrimaryKey.ShopId;

        /// <summary>
        /// Required, like OperationType, so no mapping exists without them.
        /// </summary>
        public required string ModelName { get; init; }
        public required CrudOperationType OperationType { get; init; }

        /// <summary>The bulk operation response associated with this mapping, if any.</summary>
        public object? BulkOperationResponse { get; init; }
    }
}
