using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer
{
    public interface IShopifyTransferObject
    {
        /// <summary>
        /// The Shopify Id, a gid containing the Shopify type and the key as a numeric integer value.
        /// The Id won't be returned when the object is created in shopify. It will be written into 
        /// the storage operation meta args as a marker for update operation afterwards
        /// </summary>
        string ShopifyIdentifier { get; }


        /// <summary>
        /// Name of the model of the object, used within update, insert and delete operation
        /// to identify the by the shop shopify api typed model class
        /// </summary>
        string ModelName { get; }


        /// <summary>
        /// Operation to address with the transfer:
        /// The object will be translated into shopify data transfer objects, and transferred to shopify shops
        /// </summary>
        CrudOperationType OperationType { get; }


        short ShopId { get; }


        /// <summary>
        /// Translated data model of the storage operation object
        /// </summary>
        object Model { get; }


        ErpPrimaryKey ErpPrimaryKey { get; }
    }
}
