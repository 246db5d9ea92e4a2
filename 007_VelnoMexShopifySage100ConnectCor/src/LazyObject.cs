/*
 * Lets Lazy<T> be injected: the wrapped value comes from the service provider on first read, and
 * GetRequiredService throws if T is unregistered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk;

public class LazyObject<T> : Lazy<T> where T : class
{
    public LazyObject(IServiceProvider serviceProvider) : base(() => CreateValue(serviceProvider))
    {
    }

    private static T CreateValue(IServiceProvider sp) => sp.GetRequiredService<T>();
}
