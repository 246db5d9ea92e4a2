/*
 * Passes the default log4net repository, cast to Hierarchy, to a caller-supplied callback, run
 * directly or awaited, for direct adjustment of loggers and appenders.
 */
using log4net.Repository.Hierarchy;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

public static class LoggerConfiguration
{
    public static void Configure(Action<Hierarchy> configure)
    {
        var repository = (Hierarchy)log4net.LogManager.GetRepository();
        configure(repository);
    }

    public static async Task ConfigureAsync(Func<Hierarchy, Task> configure)
    {
        var repository = (Hierarchy)log4net.LogManager.GetRepository();
        await configure(repository);
    }
}
