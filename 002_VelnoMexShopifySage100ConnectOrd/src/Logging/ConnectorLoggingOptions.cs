/*
 * Plain settings classes: the outer one names its section "ConnectorLogging" and holds one event
 * log sink setting, enabled by default.
 */
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

public class ConnectorLoggingOptions
{
    public const string SectionName = "ConnectorLogging";

    public ConnectorLoggingSinkOptions EventLog { get; set; } = new();
}

public class ConnectorLoggingSinkOptions
{
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// When left unset, this is LogLevel.Trace, the enum's zero value.
    /// </summary>
    public LogLevel MinimumLevel { get; set; }
}
