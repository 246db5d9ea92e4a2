/*
 * Maps one productVariantsBulkUpdate result line of a bulk operation. The constructor receives the
 * payload from JSON and stores it in a getter-only property, so the response cannot change after
 * deserialization. DeserializedSuccess needs only the payload, and Success also needs an empty
 * user error list. GetErrorMessages joins the user errors with commas and returns null when there
 * are none or the payload is absent.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Variants
{
    public class BulkProductVariantResponse : IBulkOperationModel
    {
        [JsonConstructor]
        public BulkProductVariantResponse(
            [JsonProperty("productVariantsBulkUpdate")]
            ProductVariantsBulkUpdate productVariantsBulkUpdate)
        {
            ProductVariantsBulkUpdate = productVariantsBulkUpdate;
        }

        public string ModelName => "ProductVariant";

        /// <summary>
        /// Updated variants are not checked, so a payload without user errors counts as success
        /// even with an empty variant list.
        /// </summary>
        public bool Success => ProductVariantsBulkUpdate != null && ProductVariantsBulkUpdate.UserErrors.IsNullOrEmpty();

        public bool DeserializedSuccess => ProductVariantsBulkUpdate != null;

        public string? GetErrorMessages()
        {
            if (ProductVariantsBulkUpdate is null || ProductVariantsBulkUpdate.UserErrors.IsNullOrEmpty())
            {
                return null;
            }

            string[] messages =
                ProductVariantsBulkUpdate.UserErrors
                    .Select(x => x.ToString()).ToArray();

            return string.Join(", ", messages);
        }

        [JsonProperty("productVariantsBulkUpdate")]
        public ProductVariantsBulkUpdate? ProductVariantsBulkUpdate { get; }
    }

    /// <summary>
    /// Variants and user errors of the update, both nullable and exposed only as read-only lists.
    /// </summary>
    public class ProductVariantsBulkUpdate
    {
        [JsonConstructor]
        public ProductVariantsBulkUpdate(
            [JsonProperty("productVariants")]
            List<ProductDefaultVariant>? productVariants,
            [JsonProperty("userErrors")]
            List<UserError>? userErrors)
        {
            ProductVariants = productVariants;
            UserErrors = userErrors;
        }

        [JsonProperty("productVariants")]
        public IReadOnlyList<ProductDefaultVariant>? ProductVariants { get; }

        [JsonProperty("userErrors")]
        public IReadOnlyList<UserError>? UserErrors { get; }
    }
}
