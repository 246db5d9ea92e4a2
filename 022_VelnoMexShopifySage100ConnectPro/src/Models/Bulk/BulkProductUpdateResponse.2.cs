/*
 * Reads the reply to a bulk product-variant update from JSON through constructor binding and
 * reports whether it worked. BulkProductVariantsResponse wraps the payload, and
 * ProductVariantsBulkUpdate holds the returned variants and user errors. Success and
 * GetErrorMessages both depend on that same user error list.
 */
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk
{
    public class BulkProductVariantsResponse : IBulkOperationModel
    {
        [JsonConstructor]
        public BulkProductVariantsResponse(
            [JsonProperty("productVariantsBulkUpdate")]
            ProductVariantsBulkUpdate productVariantsBulkUpdate)
        {
            ProductVariantsBulkUpdate = productVariantsBulkUpdate;
        }

        [JsonProperty("productVariantsBulkUpdate")]
        public ProductVariantsBulkUpdate ProductVariantsBulkUpdate { get; }

        public string ModelName
        {
            get
            {
                return "ProductVariant";
            }
        }

        public bool Success
        {
            get
            {
                // Success needs a payload and no user errors, so a missing payload counts as
                // failure.
                return ProductVariantsBulkUpdate != null && ProductVariantsBulkUpdate.UserErrors.IsNullOrEmpty();
            }
        }

        public string GetErrorMessages()
        {
            // Returns null rather than an empty string when there is nothing to report, so callers
            // must handle null.
            if (ProductVariantsBulkUpdate == null || ProductVariantsBulkUpdate.UserErrors.IsNullOrEmpty())
            {
                return null;
            }
            // Joins each error's ToString with ", ", so errors "A" and "B" give "A, B".
            var arrays = ProductVariantsBulkUpdate.UserErrors.Select(x => x.ToString()).ToArray();
            return string.Join(", ", arrays);
        }
    }

    public class ProductVariantsBulkUpdate
    {
        /// <summary>
        /// Json.NET fills these parameters by JSON property name, and the lists stay read-only
        /// afterward.
        /// </summary>
        [JsonConstructor]
        public ProductVariantsBulkUpdate(
            [JsonProperty("productVariants")]
            List<ProductVariant> productVariants,
            [JsonProperty("userErrors")]
            List<UserError> userErrors)
        {
            ProductVariants = productVariants;
            UserErrors = userErrors;
        }

        [JsonProperty("productVariants")]
        public IReadOnlyList<ProductVariant> ProductVariants { get; }

        [JsonProperty("userErrors")]
        public IReadOnlyList<UserError> UserErrors { get; }
    }
}
