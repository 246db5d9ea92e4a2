using Microsoft.Extensions.DependencyInjection;
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Example;

/// <summary>
/// Example extension: registers the key import with its cyclic scheduler and its manual job, offered on the manual sync page.
/// </summary>
public class KeyImportExtensionStartup : IExtensionStartup
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddKeyImport();
        services.AddSingleton<IChangeTrackingScheduler, KeyImportScheduler>();
        services.AddSingleton<IManualJobHandler, KeyImportJobHandler>();
        services.AddSingleton<IManualJobPresentation, KeyImportJobPresentation>();
    }
}
