/*
 * Exercises the bulk-operation layer against a local HTTP listener that stands in for the shop.
 * JsonLParser turns input models into one JSON line per record and reads result lines back into
 * typed results. IBulkQueryRunner starts or adopts a bulk query, polls its status and streams the
 * result file to a callback. Each test builds its services from the listener, which records every
 * GraphQL call and file download in Requests so the test can count or inspect them after the run.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaObjects;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ShopClient;

public class BulkTests
{
    private sealed class NoTrackedUpdate : INoUpdateFieldConfiguration
    {
        public IReadOnlySet<string> GetOmittableFields(string modelName) =>
            modelName == "InventoryItem" ? new HashSet<string> { "Tracked" } : new HashSet<string>();
    }

    /// <summary>
    /// Result model for one metaobjectUpsert line. Success needs userErrors to exist and be empty.
    /// HasValues == false is true for [], but a missing payload or a missing userErrors gives null,
    /// which is not false, so such a line counts as failed.
    /// </summary>
    public sealed class MetaObjectLine : IBulkOperationModel
    {
        public JObject? MetaobjectUpsert { get; init; }
        public string ModelName => "SmlValue";
        public bool Success => MetaobjectUpsert?["userErrors"]?.HasValues == false;
        public bool DeserializedSuccess => MetaobjectUpsert != null;
        public string GetErrorMessages() => MetaobjectUpsert?["userErrors"]?.ToString() ?? "";
    }

    [Fact]
    public void Bulk_variables_are_written_one_line_each_and_results_read_back()
    {
        var parser = new JsonLParser(new NoTrackedUpdate());
        var upsert = new MetaObjectUpsertOptions
        {
            Handle = new MetaObjectHandleInput { Type = "sml_value", Handle = "rot" },
            MetaObject = new MetaObjectUpsertBody { Fields = [new MetaObjectFieldInput { Key = "label", Value = "Rot" }] }
        };

        // The trailing newline is trimmed before splitting. Otherwise a final line terminator
        // would leave an empty extra element and the two-line count would fail.
        var lines = parser.GenerateJsonLFile([upsert, upsert], CrudOperationType.Create).TrimEnd('\n').Split('\n');
        var item = new ProductVariantInventoryItem { Sku = "A-1", Tracked = true };

        Assert.Equal(2, lines.Length);
        Assert.Equal("""{"handle":{"type":"sml_value","handle":"rot"},"metaobject":{"fields":[{"key":"label","value":"Rot"}]}}""", lines[0]);
        Assert.Contains("\"tracked\":true", parser.GenerateJsonLFile([item], CrudOperationType.Create));
        // The item is the same in both calls and only the operation differs. Update drops Tracked
        // because NoTrackedUpdate lists it for InventoryItem, while Create keeps it.
        Assert.DoesNotContain("tracked", parser.GenerateJsonLFile([item], CrudOperationType.Update));

        // Each response line wraps the mutation payload under data and carries __lineNumber. That
        // value becomes LineNumber, which lets each result be matched to its input line.
        var results = parser.ParseBulkResponse<MetaObjectLine>("""
            {"data":{"metaobjectUpsert":{"metaobject":{"id":"mo1"},"userErrors":[]}},"__lineNumber":0}
            {"data":{"metaobjectUpsert":{"metaobject":null,"userErrors":[{"field":["handle"],"message":"taken"}]}},"__lineNumber":1}
            """).ToArray();

        Assert.Equal((true, 0), (results[0].Success, results[0].LineNumber));
        Assert.Equal((false, 1), (results[1].Success, results[1].LineNumber));
        Assert.Contains("taken", results[1].GetErrorMessage());
    }

    public sealed record ProductLine(string Id);

    /// <summary>
    /// The url is written as JSON null when absent and as a quoted string otherwise, so a completed
    /// status can point at the listener's own result file.
    /// </summary>
    private static string Status(string status, string query, string? url = null) =>
        $$"""{"createdAt":"2026-05-01T10:00:00Z","id":"gid://shopify/BulkOperation/3","status":"{{status}}","query":"{{query}}","objectCount":"2","url":{{(url is null ? "null" : $"\"{url}\"")}}}""";

    private static string Data(string field, string json) => "{\"data\":{\"" + field + "\":" + json + "}}";

    [Fact]
    public async Task Running_query_with_the_same_text_is_adopted_polled_and_its_lines_streamed()
    {
        ShopListener shop = null!;
        // Routing works as follows. /result.jsonl returns two JSON lines, and a
        // currentBulkOperation query reports a running operation with the same query text. On the
        // first bulkStatus poll the count is already 1, so it answers RUNNING; the second poll
        // answers COMPLETED with a URL on the listener. shop is declared before it is assigned so
        // that this lambda can read its Requests and Url.
        shop = new ShopListener(request => request.Path == "/result.jsonl"
            ? (200, "{\"id\":\"p1\"}\n{\"id\":\"p2\"}\n")
            : request.Body.Contains("currentBulkOperation")
                ? (200, Data("currentBulkOperation", Status("RUNNING", "{ products { edges { node { id } } } }")))
                : shop.Requests.Count(x => x.Body.Contains("bulkStatus")) == 1
                    ? (200, Data("bulkOperation", Status("RUNNING", "q")))
                    : (200, Data("bulkOperation", Status("COMPLETED", "q", shop.Url + "result.jsonl"))));
        using var _ = shop;
        var ids = new List<string>();

        // The submitted text has extra outer spaces, yet the running operation is expected to be
        // adopted. The callback drains the async line stream with the token it is given.
        var outcome = await shop.Services().GetRequiredService<IBulkQueryRunner>().RunAsync<ProductLine>(1, " { products { edges { node { id } } } } ",
            async (lines, ct) => { await foreach (var line in lines.WithCancellation(ct)) ids.Add(line.Id); }, CancellationToken.None);

        Assert.Equal((BulkQueryOutcomeKind.Completed, true, "2"), (outcome.Kind, outcome.WasAdopted, outcome.ObjectCount));
        Assert.Equal(["p1", "p2"], ids);
        Assert.DoesNotContain(shop.Requests, x => x.Body.Contains("bulkOperationRunQuery"));
        Assert.Equal(2, shop.Requests.Count(x => x.Body.Contains("bulkStatus")));
    }

    [Fact]
    public async Task Foreign_query_is_skipped_and_a_lost_status_ends_as_timed_out()
    {
        using var foreign = new ShopListener(Data("currentBulkOperation", Status("CREATED", "{ orders { id } }")));
        var skipped = await foreign.Services().GetRequiredService<IBulkQueryRunner>().RunAsync<ProductLine>(1, "{ products { id } }", (_, _) => Task.CompletedTask, CancellationToken.None);
        Assert.Equal(BulkQueryOutcomeKind.SkippedForeignOperation, skipped.Kind);

        // Three canned replies: no current operation, a successful bulkOperationRunQuery with id
        // 4, then a status query that returns null. Losing the status is expected to end as
        // TimedOut and still carry the started id.
        using var lost = new ShopListener(
            """{"data":{"currentBulkOperation":null}}""",
            """{"data":{"bulkOperationRunQuery":{"bulkOperation":{"id":"gid://shopify/BulkOperation/4","status":"CREATED","createdAt":"2026-05-01T10:00:00Z","fileSize":null,"query":"q","rootObjectCount":"0","url":null,"partialDataUrl":null},"userErrors":[]}}}""",
            """{"data":{"bulkOperation":null}}""");
        var timedOut = await lost.Services().GetRequiredService<IBulkQueryRunner>().RunAsync<ProductLine>(1, "{ products { id } }", (_, _) => Task.CompletedTask, CancellationToken.None);
        Assert.Equal((BulkQueryOutcomeKind.TimedOut, "gid://shopify/BulkOperation/4"), (timedOut.Kind, timedOut.BulkId));
    }
}
