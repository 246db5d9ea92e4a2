/*
 * Passes an event to the inner appender only if its level is at least the minimum, comparing
 * log4net levels by their ranking.
 */
using log4net.Appender;
using log4net.Core;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    public sealed class LevelFilterAppender : IAppender
    {
        private readonly IAppender _inner;
        private readonly Level _minimumLevel;

        public LevelFilterAppender(IAppender inner, Level minimumLevel)
        {
            _inner = inner;
            _minimumLevel = minimumLevel;
        }

        public string Name
        {
            get => _inner.Name;
            set => _inner.Name = value;
        }

        public void DoAppend(LoggingEvent loggingEvent)
        {
            Level level = loggingEvent.Level;
            // With minimum Warn, Info is dropped while Warn and Error pass; an event with no level
            // is dropped.
            if (level == null || level < _minimumLevel) return;

            _inner.DoAppend(loggingEvent);
        }

        public void Close()
        {
            _inner.Close();
        }
    }
}
