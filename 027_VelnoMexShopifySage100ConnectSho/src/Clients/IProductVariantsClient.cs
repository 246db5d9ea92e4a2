/*
 * Declares a disposable client contract, extending IBaseClient, for starting a bulk update of
 * product variants from a file upload path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Client;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Inventory;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Product;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients
{
    public interface IProductVariantsClient : IBaseClient, IDisposable
    {
        /// <summary>
        /// The returned container is nullable, so callers must handle a null result, and the token
        /// lets them cancel the awaited call.
        /// </summary>
        Task<BulkOperationContainerDto?> ProductVariantsBulkUpdateAsync(string fileUploadPath, CancellationToken cancellationToken);
    }
}
