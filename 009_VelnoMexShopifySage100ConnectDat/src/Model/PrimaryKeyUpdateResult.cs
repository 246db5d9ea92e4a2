/*
 * Immutable record reporting whether updating a model's ERP-to-Shopify key pairing succeeded,
 * carrying both keys involved.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using System.Diagnostics.CodeAnalysis;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public record PrimaryKeyUpdateResult : IPrimaryKeyUpdateResult
    {
        /// <summary>
        /// Defaults to false, so a result counts as a failure unless Success is explicitly set.
        /// </summary>
        public bool Success { get; init; } = false;
        public required string ModelName { get; init; }
        public required ErpPrimaryKey ErpPrimaryKey { get; init; }
        public required ShopifyPrimaryKey ShopifyPrimaryKey { get; init; }
    }
}
