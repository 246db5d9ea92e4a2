/*
 * Reports a key update as a success flag plus an ERP key, a Shopify key and a model name, each of
 * which may be null.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result
{
    /// <summary>
    /// Result of Update Key Operations
    /// </summary>
    public interface IPrimaryKeyUpdateResult
    {
        bool Success { get; }

        ErpPrimaryKey? ErpPrimaryKey { get; }

        ShopifyPrimaryKey? ShopifyPrimaryKey { get; }

        string? ModelName { get; init; }
    }
}
