using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

/// <summary>
/// A discount rate (Rabattsatz) is a percentage; a rate outside 0..100 would turn into a negative or
/// an inflated price, so the model is stopped before it is transferred.
/// </summary>
internal static class DiscountRateGuard
{
    public static void EnsurePlausible(decimal? rate, string modelName, ErpPrimaryKey erpPrimaryKey)
    {
        if (rate is < 0 or > 100)
        {
            throw new InvalidOperationException($"{modelName} {erpPrimaryKey}: the discount rate {rate} is not a percentage between 0 and 100.");
        }
    }
}
