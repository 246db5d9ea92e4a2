/*
 * Exercises the order service client and SDataHelper against a real local host from
 * AppServer.Build, with files laid out in temporary folders. The first test runs a full
 * create-order call whose ERP connection cannot open, and expects a failed result that carries the
 * collected details. The other tests cover the ShopId setter refusing a shop with no connection,
 * version folder lookup, hashing with and without content, draining a tool's standard error, and
 * customers reported as failed when the call cannot be prepared. SDataClients builds the client
 * factory, whose single connection belongs to shop 1.
 */
using AppServerHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Client;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>020's order service client over 021's SData client against the stand-in application server host and 004's service.</summary>
public class SDataWireTests
{
    [Fact]
    public async Task CreateOrderAsync_runs_the_order_service_behind_the_host_and_its_result_comes_back()
    {
        // Port 0 lets the system pick a free port, read back after start; the ERP connection
        // string points at port 1 with a two-second timeout, so the database connection fails
        // quickly.
        await using var host = AppServer.Build(["--urls", "https://127.0.0.1:0", "--ConnectionStrings:Erp", "Server=127.0.0.1,1;Connect Timeout=2;TrustServerCertificate=true", "--Logging:LogLevel:Default", "Warning"]);
        await host.StartAsync();
        // The bound address is only known after StartAsync.
        var port = new Uri(host.Urls.First()).Port;

        // The files the client needs before it calls: a build folder for the reported version and ilrepack.
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "AppServer", "OrderService", "9.0.10"));
        File.WriteAllBytes(Path.Combine(root, "AppServer", "OrderService", "9.0.10", "Order.dll"), []);
        Directory.CreateDirectory(Path.Combine(root, "tools"));
        File.WriteAllBytes(Path.Combine(root, "tools", "ilrepack.exe"), []);

        var client = new OrderServiceClient(SDataClients($"127.0.0.1:{port}", root));
        // A minimal order with no positions is enough to reach the order service.
        var order = new OrderRequest { ShopId = 1, OrderId = "gid://shopify/Order/7", ReferenceNumber = "#1007", Customer = new CustomerRequest { ShopId = 1 } };

        var result = await client.CreateOrderAsync(order);

        // No ERP database answers here: the order service reports that, with the details it collected.
        Assert.Equal((order.OrderId, false, OrderStatus.BillMode), (result.OrderId, result.Success, result.OrderStatus));
        Assert.StartsWith("Internal server error", result.Message);
        Assert.Contains(result.Details, detail => detail.StartsWith("Fehler: OrderProcessor.ProcessOrder: [1/gid://shopify/Order/7]"));
    }

    [Fact]
    public void ShopId_keeps_the_old_shop_when_the_new_shop_has_no_connection()
    {
        // Only shop 1 has a connection configured; no call is made, so the unreachable address
        // does not matter here.
        var client = SDataClients("127.0.0.1:1", Path.GetTempPath()).CreateSDataClient(1);
        var shopId = client.GetType().GetProperty("ShopId")!;

        // Setting through reflection wraps the setter's exception in TargetInvocationException, so
        // the real exception is checked as InnerException.
        var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => shopId.SetValue(client, (short)2));

        Assert.IsType<InvalidOperationException>(error.InnerException);
        // After the refused change the client still reports shop 1.
        Assert.Equal((short)1, shopId.GetValue(client));
    }

    [Fact]
    public void GetAppServerVersion_skips_a_version_folder_whose_name_is_no_version()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "AppServer", "OrderService", "9.0.10"));
        // "backup" is not a version name, so the lookup must skip it rather than fail on it.
        Directory.CreateDirectory(Path.Combine(root, "AppServer", "OrderService", "backup"));

        Assert.Equal("9.0.10", new SDataHelper(new PhysicalFileProvider(root)).GetAppServerVersion(9, 0, 10));
    }

    [Fact]
    public async Task GetAssemblyInfoAsync_gives_the_same_hash_with_and_without_the_content()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "AppServer"));
        // The private prefix is read by reflection so the file written below has exactly the name
        // the helper looks for.
        var prefix = (string)typeof(SDataHelper).GetField("AppNamePrefix", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        File.WriteAllBytes(Path.Combine(root, "AppServer", prefix + "OrderService.dll"), [1, 2, 3]);
        var order = Path.Combine(root, "Order.dll");
        File.WriteAllBytes(order, [4, 5]);
        var helper = new SDataHelper(new PhysicalFileProvider(root));

        // The path is wrapped in quotes; the last argument is the only difference between the two
        // calls.
        var asked = await helper.GetAssemblyInfoAsync("9.0.10", ["\"" + order + "\""], "id", "OrderService", false);
        var uploaded = await helper.GetAssemblyInfoAsync("9.0.10", ["\"" + order + "\""], "id", "OrderService", true);

        Assert.Equal(asked.Hash, uploaded.Hash);
    }

    [Fact]
    public async Task PackAppServerAssemblyAsync_ends_when_the_tool_writes_much_to_standard_error()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var tool = Path.Combine(root, "ilrepack.exe");
        // The script writes 200000 bytes to standard error, more than a pipe buffer usually holds,
        // so it can only exit if that stream is read while it runs; SetUnixFileMode makes this
        // test Unix-only.
        File.WriteAllText(tool, "#!/bin/sh\nhead -c 200000 /dev/zero >&2\n");
        File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var args = new AppServerAssemblyArgs { AppName = "OrderService", AppPath = root, AppServerPath = root, IlRepackPath = tool, CombinedPaths = [] };

        var pack = new SDataHelper(new PhysicalFileProvider(root)).PackAppServerAssemblyAsync(args);

        // WhenAny with a 30-second delay makes a hang fail the assertion instead of blocking the
        // test run.
        Assert.Same(pack, await Task.WhenAny(pack, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.True(await pack);
    }

    [Fact]
    public async Task CreateCustomersAsync_reports_the_customers_as_failed_when_the_call_cannot_be_prepared()
    {
        // Nothing listens on port 1, so the version request fails and no method request is made.
        var client = new OrderServiceClient(SDataClients("127.0.0.1:1", Path.GetTempPath()));

        var results = await client.CreateCustomersAsync([new CustomerRequest { ShopId = 1, CustomerId = "gid://shopify/Customer/3" }]);

        // The single customer comes back, keeping its id, with Success false.
        Assert.Equal(("gid://shopify/Customer/3", false), results.Select(result => (result.CustomerId, result.Success)).Single());
    }

    /// <summary>The SData client factory for shop 1 at the given address, with the build files under the given root.</summary>
    private static SDataClientFactory SDataClients(string baseAddress, string root)
    {
        // One connection, for shop 1 with mandant 1, at the given address.
        var configuration = new OfficeLineConfigurationManager(new ServiceSettingsSection
        {
            SDataConnections = [new SDataConnection { ShopId = 1, Mandant = 1, Database = "erp", BaseAddress = baseAddress, Unsecure = true }]
        });
        // AddSDataClient registers the HTTP client setup that SDataClientFactory draws from.
        var httpClients = new ServiceCollection().AddSDataClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        return new SDataClientFactory(httpClients, configuration, new SDataHelper(new PhysicalFileProvider(root)));
    }
}
