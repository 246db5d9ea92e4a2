namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    /// <summary>Marks an appender that writes to the operating system's event log.</summary>
    public interface IEventLogAppender
    {
    }
}
