/*
 * Builds a host with the connector's logging and checks that records from ILogger and from the
 * static Logger both reach the log4net root hierarchy. The constructor attaches a MemoryAppender
 * to the root after the host is built, and Dispose removes it, so events are captured for the
 * duration of one test.
 */
using log4net.Appender;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Hosting;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Hosting;

/// <summary>014's logging, set up as the admin host sets it up.</summary>
public sealed class ConnectorLoggingTests : IDisposable
{
    private readonly IHost _host;
    private readonly MemoryAppender _memory = new();

    public ConnectorLoggingTests()
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Logging.AddConnectorLogging();
        builder.Services.AddConnectorLoggingOptions();
        // Not disposed: the order service's static Logger keeps this factory for the rest of the process, as in the host.
        _host = builder.Build().InitializeConnectorLogging();
        LoggerConfiguration.Configure(hierarchy => hierarchy.Root.AddAppender(_memory));
    }

    public void Dispose() => LoggerConfiguration.Configure(hierarchy => hierarchy.Root.RemoveAppender(_memory));

    [Fact]
    public void A_record_written_through_ILogger_reaches_the_log4net_root()
    {
        // Structured arguments are formatted into the message before it reaches log4net, and the
        // logger name is the full name of the category type.
        _host.Services.GetRequiredService<ILogger<ConnectorLoggingTests>>().LogInformation("Order {Id} imported", 9);

        var record = Assert.Single(_memory.GetEvents(), e => e.MessageObject is LogMessage { Message: "Order 9 imported" });
        Assert.Equal((log4net.Core.Level.Info, typeof(ConnectorLoggingTests).FullName), (record.Level, record.LoggerName));
    }

    [Fact]
    public void A_static_Logger_call_without_metadata_reaches_the_log4net_root_and_a_scope_leaves_no_property_behind()
    {
        // The cast to LoggingMetadata picks the overload that takes metadata, so this covers a
        // call whose metadata is null.
        Logger.Error("Sync", "Run", "no metadata", (LoggingMetadata?)null);

        var record = Assert.Single(_memory.GetEvents(), e => e.MessageObject is LogMessage { Message: "no metadata" });
        Assert.Equal(log4net.Core.Level.Error, record.Level);

        // A scope whose template repeats OrderId must not throw, and once disposed it must leave
        // no OrderId in log4net's logical thread context.
        using (_host.Services.GetRequiredService<ILogger<ConnectorLoggingTests>>().BeginScope("{OrderId} {OrderId}", 1, 2)) { }
        Assert.Null(log4net.LogicalThreadContext.Properties["OrderId"]);
    }
}
