using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;

/// <summary>Applies the staged key import and reports its effect.</summary>
public interface IKeyImportContext
{
    /// <summary>Applies the staged lines for the shop and returns a report of the changes.</summary>
    /// <param name="shopId">The Shopify shop being reconciled.</param>
    /// <param name="stagedCount">How many lines this run staged.</param>
    /// <param name="snapshotStartedAt">When the source snapshot began streaming, if known.</param>
    /// <param name="cancellationToken">Cancels the operation.</param>
    Task<KeyImportReport> ApplyAsync(short shopId, int stagedCount, DateTime? snapshotStartedAt, CancellationToken cancellationToken);
}
