/*
 * Declares the async calls made to a shop's SData service, plus a factory that creates one such
 * client for each shop id.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;

namespace Sage100Connect.OrderService.SData.Sdk.Contracts;

/// <summary>Calls the SData service of one shop's ERP tenant.</summary>
public interface ISDataClient
{
    Task<IsAliveResponse> IsAlive();

    Task<BuildInfo> GetBuildInfo();

    Task<T> ExecuteMethodAsync<T>(ExecuteMethodRequest request);

    Task<bool> IsAssemblyPresent(IsAssemblyPresentRequest request);

    /// <summary>
    /// Builds the request that ExecuteMethodAsync expects from the app, the extension folder, the
    /// assembly identifier, the shop, the class, the method and one parameter.
    /// </summary>
    Task<ExecuteMethodRequest> CreateExecuteMethodRequestAsync<T>(string appName, string appExtensionFolder, string uniqueIdentifier, short shopId, string className, string methodName, T parameter);
}

public interface ISDataClientFactory
{
    /// <summary>
    /// Each call gets a client bound to the given shopId.
    /// </summary>
    ISDataClient CreateSDataClient(short shopId);
}
