namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;

/// <summary>
/// Thrown when Shopify communication stops with a retryable throttle response.
/// </summary>
/// <remarks>
/// This is for the cases that end in a <see cref="System.Net.HttpStatusCode.TooManyRequests"/>
/// response being returned to the caller, either because the retry budget ran out or because
/// the request carried no safe automatic retry. The outcome of the ongoing delta job is therefore
/// left open, so processing can stop, and the caller is able to report the expected waiting time.
/// </remarks>
public class ShopifyThrottleException(string message, TimeSpan? retryAfter = null) : Exception(message)
{
    public TimeSpan? RetryAfter { get; } = retryAfter;
}
