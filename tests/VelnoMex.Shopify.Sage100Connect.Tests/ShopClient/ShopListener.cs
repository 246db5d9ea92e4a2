/*
 * Serves HTTP on a free loopback port from a background loop. For each request it logs the path,
 * the X-Shopify-Access-Token header and the body into Requests, then replies with the status and
 * JSON body the answer function picks. The listener starts in the constructor and stops on
 * Dispose. Services() builds a container whose configuration maps shop 1 to this listener's
 * admin/api/graphql.json path.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ShopClient;

/// <summary>
/// A shop API on 127.0.0.1: records each request and answers what the test's function returns for
/// it (a status code and a JSON body). Services() wires the shop clients the way the hosts do, with
/// shop 1 pointed at this listener.
/// </summary>
internal sealed class ShopListener : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<Request, (int Status, string Body)> _answer;

    public record Request(string Path, string? Token, string Body)
    {
        /// <summary>
        /// Parsed again on each access, so a body that is not JSON throws here and not when the
        /// request is recorded.
        /// </summary>
        public JsonElement Json => JsonDocument.Parse(Body).RootElement;
        public JsonElement Variables => Json.GetProperty("variables");
    }

    public List<Request> Requests { get; } = [];
    public string Url { get; }

    public ShopListener(Func<Request, (int Status, string Body)> answer)
    {
        _answer = answer;
        // Binding a TcpListener to port 0 lets the OS choose a free port. The port is read and
        // released so the HttpListener can claim it under an explicit prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    /// <summary>
    /// Replies in order. The request is recorded before _answer runs, so the Nth request gets
    /// answers[N-1], and every request past the last reuses the last entry: with three answers, the
    /// fifth request gets answers[2].
    /// </summary>
    public ShopListener(params string[] answers) : this(_ => (200, "")) =>
        _answer = request => (200, answers[Math.Min(Requests.Count, answers.Length) - 1]);

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Close() in Dispose makes the pending GetContextAsync throw, and that ends the loop
            // here.
            try { context = await _listener.GetContextAsync(); }
            catch { return; }

            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var request = new Request(context.Request.Url!.AbsolutePath, context.Request.Headers["X-Shopify-Access-Token"], body);
            lock (Requests) Requests.Add(request);
            var (status, answer) = _answer(request);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
            context.Response.Close();
        }
    }

    public ServiceProvider Services() => new ServiceCollection()
        .AddLogging()
        .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["shopApiMapping:mappings:1:shopId"] = "1",
            ["shopApiMapping:mappings:1:apiUrl"] = Url + "admin/api/graphql.json",
            ["shopApiMapping:mappings:1:apiSecret"] = "secret-1"
        }).Build())
        .AddCoreServices()
        .AddShopifyClientServices()
        .BuildServiceProvider();

    public void Dispose() => _listener.Close();
}
