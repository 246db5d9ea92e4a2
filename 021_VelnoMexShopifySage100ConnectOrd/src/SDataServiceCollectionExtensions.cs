/*
 * Registers SDataHelper and SDataClientFactory as singletons, along with a PhysicalFileProvider
 * rooted at AppContext.BaseDirectory, the same root PackAppServerAssemblyAsync uses for its
 * absolute paths. It also adds a default HttpClient factory and a named "Unsecure" client whose
 * handler selects client certificates manually and accepts any server certificate, as
 * SDataConnection.Unsecure says.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Sage100Connect.OrderService.SData.Sdk.Contracts;
using System.Net.Security;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

public static class SDataServiceCollectionExtensions
{
    public static IServiceCollection AddSDataClient(this IServiceCollection services)
    {
        services.AddSingleton<ISDataHelper, SDataHelper>();
        services.AddSingleton<ISDataClientFactory, SDataClientFactory>();
        // This is makes it easy to read physical file content, but not efficient
        services.AddSingleton<IFileProvider>(new PhysicalFileProvider(AppContext.BaseDirectory));
        services.AddHttpClient();
        services.AddHttpClient("Unsecure").ConfigurePrimaryHttpMessageHandler(
            () => new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator,
            });
        return services;
    }
}
