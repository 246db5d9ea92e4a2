/*
 * Creates and caches one GalrenorLogger per category name. Each wraps the log4net logger of that
 * name for the entry assembly and shares a single scope provider. Disposing shuts down log4net as
 * a whole.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

internal class GalrenorLoggerProvider : ILoggerProvider
{
    private readonly ConcurrentDictionary<string, GalrenorLogger> _loggers = new();
    private readonly LogicalThreadContextScopeProvider _scopeProvider = new();

    public ILogger CreateLogger(string categoryName)
    {
        return _loggers.GetOrAdd(categoryName, 
            static (c, self) => new GalrenorLogger(log4net.Core.LoggerManager.GetLogger(System.Reflection.Assembly.GetEntryAssembly(), c), self._scopeProvider, c), 
            this);
    }

    public void Dispose()
    {
        log4net.LogManager.Shutdown();
    }
}
