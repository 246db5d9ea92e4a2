/*
 * Contract for reading a bulk result file from its download URL as a stream of typed lines.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

public interface IBulkResultReader
{
    IAsyncEnumerable<TLine> ReadLinesAsync<TLine>(string downloadUrl, CancellationToken cancellationToken)
        where TLine : class;
}
