/*
 * Checks the search query and creation-time cut-off built by OrderImportCriteria, and the model
 * analyzer registered by AddModelProvider, which reports model classes and their properties.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Model.Provider;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ShopClient;

public class OrderImportCriteriaTests
{
    [Fact]
    public void Search_query_filters_status_test_orders_and_tags_and_the_release_tag_can_replace_the_status_filter()
    {
        var criteria = new OrderImportCriteria(["paid", "authorized"], "unfulfilled", true, null, ["hold"], new OrderReleaseGate("freigabe", false));

        // Terms come in a fixed order: financial statuses ORed in parentheses, the fulfillment
        // status, the release tag, test:false, then the ERP-Imported exclusion ahead of the
        // configured excluded tags.
        Assert.Equal("(financial_status:paid OR financial_status:authorized) AND fulfillment_status:unfulfilled AND tag:'freigabe' AND test:false AND -tag:'ERP-Imported' AND -tag:'hold'",
            criteria.ToSearchQuery());
        // With the gate's second argument true, the release tag replaces the status filters. Test
        // filtering is off here and there are no extra tags, so only the tag and the imported
        // exclusion remain.
        Assert.Equal("tag:'freigabe' AND -tag:'ERP-Imported'",
            new OrderImportCriteria(["paid"], "unfulfilled", false, null, [], new OrderReleaseGate("freigabe", true)).ToSearchQuery());
        Assert.DoesNotContain("fulfillment_status", criteria.WithoutFulfillmentStatus().ToSearchQuery());
    }

    [Fact]
    public void Grace_period_defers_orders_created_after_its_limit()
    {
        // The fourth argument is the limit. Orders created one minute before it pass, and orders
        // created one minute after it are deferred.
        var criteria = new OrderImportCriteria(["paid"], null, false, new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc), [], null);

        Assert.True(criteria.IsCreatedEarlyEnough(new DateTime(2026, 5, 1, 11, 59, 0, DateTimeKind.Utc)));
        Assert.False(criteria.IsCreatedEarlyEnough(new DateTime(2026, 5, 1, 12, 1, 0, DateTimeKind.Utc)));
    }

    [Fact]
    public void Model_tree_lists_the_model_classes_below_a_model()
    {
        var analyzer = new ServiceCollection().AddLogging().AddModelProvider().BuildServiceProvider().GetRequiredService<IModelAnalyzer>();

        // Child lookup ignores case, since product and Product give the same result. An unknown
        // model yields an empty list rather than an error.
        Assert.Equal(["ProductSeo"], analyzer.GetDirectChildren("product"));
        Assert.Equal(["ProductSeo"], analyzer.GetChildrenFlatRecursive("Product"));
        Assert.Contains(analyzer.GetModelProperties("InventoryItem"), p => p.PropertyName == "Sku" && p.DataType == typeof(string));
        Assert.Empty(analyzer.GetDirectChildren("NoSuchModel"));
    }
}
