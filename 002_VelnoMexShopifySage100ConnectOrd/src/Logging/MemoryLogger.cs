/*
 * Records every log call in memory so that what was logged can be inspected later. IsEnabled
 * always returns true, so no level is filtered, and each call becomes an InMemoryLogMessage, kept
 * in call order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    public class MemoryLogger : ILogger
    {
        public List<InMemoryLogMessage> Messages { get; } = new();

        private readonly IExternalScopeProvider _scopeProvider = new LoggerExternalScopeProvider();

        public IDisposable BeginScope<TState>(TState state) => _scopeProvider.Push(state);

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            // The formatter is wrapped to take object; it casts back to TState, so it works only
            // with the entry's own State.
            Messages.Add(new InMemoryLogMessage(logLevel, eventId, state, exception,
                (s, ex) => formatter((TState)s, ex)));
        }
    }

    public record InMemoryLogMessage(LogLevel Level, EventId EventId, object State, Exception Exception,
        Func<object, Exception, string> Formatter);
}
