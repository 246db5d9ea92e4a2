/*
 * Maps one productCreateMedia result line of a Shopify bulk operation and reports its outcome
 * through the IBulkOperationModel members. DeserializedSuccess only needs the container. Success
 * also needs at least one created media entry and an empty user error list, and GetErrorMessages
 * joins the user errors with commas.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk
{
    public class BulkMediaAssignmentResponse : IBulkOperationModel
    {
        public string ModelName => "Product";

        /// <summary>
        /// A container with no media entries is not a success, even when it has no user errors.
        /// </summary>
        public bool Success => ProductCreateMedia?.Media?.Any() == true && ProductCreateMedia.MediaUserErrors.IsNullOrEmpty();

        public bool DeserializedSuccess => ProductCreateMedia != null;

        [JsonProperty("productCreateMedia")]
        public BulkMediaCreateContainer? ProductCreateMedia { get; set; }

        public string? GetErrorMessages()
        {
            if (ProductCreateMedia is null || ProductCreateMedia.MediaUserErrors.IsNullOrEmpty())
            {
                return null;
            }

            string[] messages = ProductCreateMedia.MediaUserErrors
    .Select(x => x.ToString()).ToArray();

            return string.Join(", ", messages);
        }
    }

    public class BulkMediaCreateContainer
    {
        [JsonProperty("media")]
        public List<Node>? Media { get; set; }

        [JsonProperty("product")]
        public Products.Product? Product { get; set; }

        [JsonProperty("mediaUserErrors")]
        public List<UserError>? MediaUserErrors { get; set; }
    }

    /// <summary>
    /// Only the id of each created media entry is mapped.
    /// </summary>
    public class Node
    {
        [JsonProperty("id")]
        public string? Id { get; set; }
    }
}
