using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;

/// <summary>Stages Shopify variant lines into SC_KeyImportStage.</summary>
public interface IKeyImportStageContext
{
    /// <summary>
    /// Clears the shop's stage rows, then writes the given lines into SC_KeyImportStage.
    /// </summary>
    /// <param name="shopId">The Shopify shop whose staged rows are replaced; rows of other shops are never touched.</param>
    /// <param name="lines">The variant lines to stage, streamed.</param>
    /// <param name="cancellationToken">Cancels the clear or the bulk write.</param>
    /// <returns>The number of lines written.</returns>
    Task<int> ReplaceAsync(short shopId, IAsyncEnumerable<ShopVariantLine> lines, CancellationToken cancellationToken);
}
