/*
 * Contract implemented by SDataHelper: resolve an app-server version, build merge arguments for
 * it, run the merge, and read back the merged assembly's version, hash and optional Base64
 * content.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

public interface ISDataHelper
{
    string GetAppServerVersion(int major, int minor, int revision);
    AppServerAssemblyArgs GetAppServerAssemblyArgs(string targetAppServerVersion, string appName,
        string appExtensionFolder);

    Task<AssemblyInfo> GetAssemblyInfoAsync(string targetAppServerVersion, IEnumerable<string> loadedAssemblies,
        string uniqueIdentifier, string appName, bool loadAssemblyContent = true);

    Task<bool> PackAppServerAssemblyAsync(AppServerAssemblyArgs appServerAssemblyArgs);
}
