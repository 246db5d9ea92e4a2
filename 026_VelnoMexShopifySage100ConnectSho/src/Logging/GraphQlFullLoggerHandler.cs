/*
 * Logs the full GraphQL exchange passing through the HTTP pipeline. The outgoing request body is
 * read and logged at Information level when the request has content. The request then goes to the
 * inner handler, and the complete response body is read and logged before the unchanged response
 * is returned.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;


namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Logging;
public class GraphQlFullLoggerHandler : DelegatingHandler
{
    private readonly ILogger<GraphQlFullLoggerHandler> _logger;

    public GraphQlFullLoggerHandler(ILogger<GraphQlFullLoggerHandler> logger)
    {
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // Request loggen
        if (request.Content != null)
        {
            var reqBody = await request.Content.ReadAsStringAsync(cancellationToken);
            _logger.LogInformation("=== OUTGOING GRAPHQL REQUEST ===\n{Body}", reqBody);
        }

        // Logging happens only after the inner handler returns, so an exception thrown there
        // propagates with no response log.
        var response = await base.SendAsync(request, cancellationToken);

        // Response loggen BEVOR der Client dekodiert und verschluckt
        var resBody = await response.Content.ReadAsStringAsync(cancellationToken);
        _logger.LogInformation("=== ROHE ANTWORT VON SHOPIFY ===\n{Body}", resBody);

        return response;
    }
}
