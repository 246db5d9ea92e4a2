namespace VelnoMex.Shopify.Sage100Connect.Hosting;

/// <summary>
/// Marker, den <c>AddConnectorLogging</c> in den Container legt.
/// </summary>
public sealed class ConnectorLoggingMarker
{
}
