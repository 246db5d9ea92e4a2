/*
 * Contract whose implementers add service registrations to the given IServiceCollection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public interface IExtensionStartup
{
    public void ConfigureServices(IServiceCollection services);
}
