/*
 * Maps the metafieldsSet result line of a bulk operation: MetaFieldsSetBulkResponse wraps the
 * payload, which carries the metafields Shopify returned and the user errors. DeserializedSuccess
 * needs only the payload, and Success also needs an empty user error list. GetErrorMessages joins
 * the user errors with commas, or returns null when there are none.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.MetaFields
{
    /// <summary>
    /// Result of a <c>metafieldsSet</c> bulk operation line.
    /// </summary>
    public class MetaFieldsSetBulkResponse : IBulkOperationModel
    {
        [JsonProperty("metafieldsSet")]
        public MetaFieldsSetPayload? MetaFieldsSet { get; init; }

        public string ModelName => "SmlMetaField";

        /// <summary>
        /// Unlike the media response, success does not require any returned metafields; only the
        /// payload and its user errors decide.
        /// </summary>
        public bool Success => MetaFieldsSet is not null && MetaFieldsSet.UserErrors.IsNullOrEmpty();

        public bool DeserializedSuccess => MetaFieldsSet is not null;

        public string? GetErrorMessages()
        {
            if (MetaFieldsSet is null || MetaFieldsSet.UserErrors.IsNullOrEmpty())
            {
                return null;
            }

            return string.Join(", ", MetaFieldsSet.UserErrors.Select(x => x.ToString()));
        }
    }

    public class MetaFieldsSetPayload
    {
        [JsonProperty("metafields")]
        public List<MetaFieldReference>? MetaFields { get; init; }

        [JsonProperty("userErrors")]
        public List<UserError>? UserErrors { get; init; }
    }

    /// <summary>
    /// Outcome reference describing a metafield that exists in Shopify.
    /// </summary>
    public class MetaFieldReference
    {
        [JsonProperty("id")]
        public string? Id { get; init; }

        [JsonProperty("namespace")]
        public string? Namespace { get; init; }

        [JsonProperty("key")]
        public string? Key { get; init; }
    }
}
