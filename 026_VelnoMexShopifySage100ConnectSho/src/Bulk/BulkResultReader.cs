/*
 * Downloads a bulk result file over HTTP and streams it back one object per line, each line parsed
 * as a JSON document of the caller's type. The body is read while it arrives rather than buffered
 * whole. Lines that are blank, fail to parse or deserialize to null are skipped, and only parse
 * failures are logged.
 */
using System.Runtime.CompilerServices;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Bulk;

internal class BulkResultReader : IBulkResultReader
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<BulkResultReader> _logger;

    private static readonly System.Text.Json.JsonSerializerOptions LineOptions = JsonSerializationOptions.Options;

    public BulkResultReader(IHttpClientFactory httpClientFactory, ILogger<BulkResultReader> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// The attribute lets a token given through WithCancellation reach this enumerator as well as
    /// one passed directly.
    /// </summary>
    public async IAsyncEnumerable<TLine> ReadLinesAsync<TLine>(string downloadUrl, [EnumeratorCancellation] CancellationToken cancellationToken) 
        where TLine : class
    {
        //check url
        if (!Uri.TryCreate(downloadUrl, UriKind.Absolute, out var uri))
        {
            throw new UriFormatException($"Unable to parse '{downloadUrl}' as URI!");
        }

        var httpClient = _httpClientFactory.CreateClient();
        // ResponseHeadersRead returns once headers arrive, so the body streams instead of loading
        // into memory first.
        using var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        //read stream line by line
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var reader = new StreamReader(stream);

        int i = 0;

        while (true)
        {
            string? line;

            //next line
            line = await reader.ReadLineAsync(cancellationToken);

            if (line is null)
            {
                //done
                break;
            }

            // Counted before the blank-line check, so the logged number is the line's 1-based
            // position in the file, e.g. third line gives 3.
            i++;

            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            TLine? obj;

            try
            {
                obj = System.Text.Json.JsonSerializer.Deserialize<TLine>(line, LineOptions);
            }
            catch (System.Text.Json.JsonException ex)
            {
                _logger.LogError(ex, "Unable to parse line {LineNumber} of the bulk result: {Line}", i, line);
                // One malformed line is dropped and logged; reading continues with the next.
                continue;
            }

            if (obj is null)
            {
                continue;
            }

            //result
            yield return obj;
        }
    }
}
