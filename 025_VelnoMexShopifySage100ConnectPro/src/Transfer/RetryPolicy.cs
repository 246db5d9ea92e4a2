namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Transfer
{
    /// <summary>
    /// Retry policy for processing failing records within a bulk operation
    /// </summary>
    internal static class RetryPolicy
    {
        internal const int MaxAttempts = 5;

        private static readonly TimeSpan BaseDelay = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan MaxDelay = TimeSpan.FromMinutes(60);

        /// <summary>
        /// Indicates whether a record has exhausted all of its retries.
        /// </summary>
        /// <param name="retries">The current number of retries.</param>
        public static bool IsExhausted(int? retries) =>
            retries.GetValueOrDefault() >= MaxAttempts;

        /// <summary>
        /// Computes the backoff delay before retrying the given failing record.
        /// </summary>
        /// <param name="attempt">The (1 based) attempt number of the failure.</param>
        public static TimeSpan ComputeBackoff(int attempt)
        {
            if (attempt < 1)
            {
                attempt = 1;
            }

            var delay = BaseDelay.Ticks * Math.Pow(2, attempt - 1);

            if (double.IsInfinity(delay) || delay >= MaxDelay.Ticks)
                return MaxDelay;

            return TimeSpan.FromTicks((long) delay);
        }
    }
}
