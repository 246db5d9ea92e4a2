using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// Concrete materialized row for the per-shop <c>ShopifyMarket</c> table, isolated by MANDANT_ID like
/// every sync-managed table. See <see cref="IMarket"/> for the row contract.
/// </summary>
public class Market : IMarket
{
    /// <inheritdoc />
    public int MarketId { get; set; }

    /// <inheritdoc />
    public string MarketKey { get; set; } = string.Empty;

    /// <inheritdoc />
    public string Origin { get; set; } = "Local";

    /// <inheritdoc />
    public int Mandant { get; set; }

    /// <inheritdoc />
    public short ShopId { get; set; }

    /// <inheritdoc />
    public string Name { get; set; }

    /// <inheritdoc />
    public string Handle { get; set; }

    /// <inheritdoc />
    public string CountryCodes { get; set; }

    /// <inheritdoc />
    public bool Enabled { get; set; }

    /// <inheritdoc />
    public string ShopifyMarketId { get; set; }

    /// <inheritdoc />
    public string PushedConfigHash { get; set; }
}
