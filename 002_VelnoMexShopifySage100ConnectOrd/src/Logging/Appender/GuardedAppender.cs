/*
 * Wraps another appender so that its first exception is reported once through the callback and
 * then disables it; from then on every event is dropped and HasFailed is true. Close swallows
 * exceptions from the inner appender.
 */
using System;
using System.Threading;
using log4net.Appender;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    public sealed class GuardedAppender : IAppender
    {
        private readonly IAppender _inner;
        private readonly Action<Exception> _onFirstFailure;
        private int _failed;

        public GuardedAppender(IAppender inner, Action<Exception> onFirstFailure)
        {
            _inner = inner;
            _onFirstFailure = onFirstFailure;
        }

        public bool HasFailed => _failed != 0;

        public string Name
        {
            get => _inner.Name;
            set => _inner.Name = value;
        }

        public void DoAppend(log4net.Core.LoggingEvent loggingEvent)
        {
            // Once failed, the wrapper stays off for its lifetime; nothing resets _failed.
            if (_failed != 0) return;

            try
            {
                _inner.DoAppend(loggingEvent);
            }
            catch (Exception ex)
            {
                // Only the first failure is reported — a broken backend would otherwise produce
                // exactly one error per log event, which floods network/Windows event logs.
                if (Interlocked.Exchange(ref _failed, 1) != 0) return;

                // The Exchange above lets only one of several threads failing at once get here, so
                // the callback runs at most once.
                try
                {
                    _onFirstFailure?.Invoke(ex);
                }
                catch (Exception)
                {
                    // Never let reporting failures propagate into the logger.
                }
            }
        }

        public void Close()
        {
            try
            {
                _inner.Close();
            }
            catch (Exception)
            {
                // Swallow close failures; logging must never throw back into the host.
            }
        }
    }
}
