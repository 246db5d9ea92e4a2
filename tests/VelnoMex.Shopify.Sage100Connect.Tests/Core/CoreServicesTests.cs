using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class CoreServicesTests
{
    [Fact]
    public void BindsTheShopApiMappingAndResolvesLazyServices()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["shopApiMapping:debugGraphQl"] = "true",
            ["shopApiMapping:mappings:1:shopId"] = "1",
            ["shopApiMapping:mappings:1:apiUrl"] = "http://127.0.0.1:5099/graphql",
            ["shopApiMapping:mappings:1:apiSecret"] = "secret",
        }).Build();
        var provider = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddCoreServices().BuildServiceProvider();

        var options = provider.GetRequiredService<IOptions<ShopApiClientConfiguration>>().Value;
        var lazyState = provider.GetRequiredService<Lazy<IConnectorRuntimeState>>();

        Assert.True(options.DebugGraphQl);
        Assert.Equal("http://127.0.0.1:5099/graphql", options.Mappings[1].ApiUrl);
        Assert.Equal("secret", options.Mappings[1].ApiSecret);
        Assert.Same(provider.GetRequiredService<IConnectorRuntimeState>(), lazyState.Value);
    }
}
