/*
 * Maps the metaobjectUpsert result line of a bulk operation: the payload holds the upserted
 * metaobject's id, type and handle plus the user errors. DeserializedSuccess needs only the
 * payload, and Success also needs an empty user error list. GetErrorMessages returns the user
 * errors joined with commas, or null when there are none or the payload is missing.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.MetaObjects
{
    /// <summary>
    /// Result of a <c>metaobjectUpsert</c> bulk operation line.
    /// </summary>
    public class MetaObjectUpsertBulkResponse : IBulkOperationModel
    {
        [JsonProperty("metaobjectUpsert")]
        public MetaObjectUpsertPayload? MetaObjectUpsert { get; init; }

        public string ModelName => "SmlMetaObject";

        /// <summary>
        /// A null MetaObject does not make the line fail; only the payload and its user errors
        /// decide.
        /// </summary>
        public bool Success => MetaObjectUpsert is not null && MetaObjectUpsert.UserErrors.IsNullOrEmpty();

        public bool DeserializedSuccess => MetaObjectUpsert is not null;

        public string? GetErrorMessages()
        {
            if (MetaObjectUpsert is null || MetaObjectUpsert.UserErrors.IsNullOrEmpty())
            {
                return null;
            }

            return string.Join(", ", MetaObjectUpsert.UserErrors.Select(x => x.ToString()));
        }
    }

    public class MetaObjectUpsertPayload
    {
        [JsonProperty("metaobject")]
        public MetaObjectReference? MetaObject { get; init; }

        [JsonProperty("userErrors")]
        public List<UserError>? UserErrors { get; init; }
    }

    /// <summary>
    /// Outcome reference describing a metaobject that exists in Shopify.
    /// </summary>
    public class MetaObjectReference
    {
        [JsonProperty("id")]
        public string? Id { get; init; }

        [JsonProperty("type")]
        public string? Type { get; init; }

        [JsonProperty("handle")]
        public string? Handle { get; init; }
    }
}
