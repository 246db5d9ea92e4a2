/*
 * Calls an SData service over HTTP for one shop at a time. SDataClient looks up the shop's
 * SDataConnection from IOfficeLineConfiguration and writes Basic auth and fixed headers onto the
 * injected HttpClient. Every call goes through GetJsonDataAsync, which posts JSON to a service
 * endpoint and unwraps an HTML-encoded JSON result; the public calls log failures and return null,
 * false or default instead of throwing. CreateExecuteMethodRequestAsync chains them: it reads the
 * server build, resolves the AppServer assembly arguments and asks whether the assembly already
 * exists on the server, and it packs and re-reads the assembly only when it does not.
 */
using System.Net.Http.Json;
using System.Text.Json;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;
using Sage100Connect.OrderService.SData.Sdk.Contracts;
using System.Web;
using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

internal class SDataClient : ISDataClient
{
    /// <summary>
    /// Supplied by the factory; SetDefaultHeaders rewrites its default headers, so every later
    /// request through this instance carries the current shop's credentials.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ISDataHelper _sDataHelper;

    private readonly IOfficeLineConfiguration _officeLineConfiguration;
    /// <summary>
    /// The current shop's connection, read on every request to build the URL and replaced together
    /// with the headers when ShopId changes.
    /// </summary>
    private SDataConnection _sDataConnection;

    public TimeSpan Timeout
    {
        get => _httpClient.Timeout;
        set => _httpClient.Timeout = value;
    }

    private short shopIdInternal;

    public short ShopId
    {
        get => shopIdInternal;
        set
        {
            // Setting the same shop again does nothing: there is no lookup, and the headers and
            // correlation ID stay as they are.
            if (shopIdInternal == value)
            {
                return;
            }

            // The lookup comes first, so a failed lookup leaves ShopId and the connection unchanged.
            _sDataConnection = _officeLineConfiguration.GetSDataConnection(value)
                               ?? throw new InvalidOperationException($"SDataConnection {value} not configured");
            shopIdInternal = value;

            SetDefaultHeaders(_httpClient, _sDataConnection);
        }
    }

    #region Construction

    public SDataClient(IOfficeLineConfiguration officeLineConfiguration, HttpClient httpClient, ISDataHelper sDataHelper, short shopId)
    {
        _officeLineConfiguration = officeLineConfiguration;
        _httpClient = httpClient;
        _sDataHelper = sDataHelper;
        // The backing field starts at 0, so for shopId 0 the setter returns early without a
        // lookup; the explicit lookup below covers that case and, for any other shop, repeats what
        // the setter already did.
        ShopId = shopId;
        _sDataConnection = _officeLineConfiguration.GetSDataConnection(ShopId)
                           ?? throw new InvalidOperationException($"SDataConnection for {ShopId} not configured");

        SetDefaultHeaders(_httpClient, _sDataConnection);
    }

    #endregion

    public async Task<IsAliveResponse> IsAlive()
    {
        IsAliveResponse res = null;
        try
        {
            // An empty object is posted as the body; a failed or unparsable reply arrives here as
            // null.
            res = await GetJsonDataAsync<IsAliveResponse, object>("IsAlive", new());
        }
        catch (Exception e)
        {
            Logger.Error(nameof(SDataClient), nameof(IsAlive), "Error calling GetVersion", e);
        }

        return res;
    }

    public async Task<BuildInfo> GetBuildInfo()
    {
        BuildInfo res = null;
        try
        {
            res = await GetJsonDataAsync<BuildInfo, object>("GetVersion", new());
            // A server that reports 9.1 is treated as 9.0 revision 10 whatever its revision, so it
            // resolves like 9.0.10 in GetAppServerVersion.
            if (res is { Major: 9, Minor: 1 })
            {
                res.Minor = 0;
                res.Revision = 10;
            }
        }
        catch (Exception e)
        {
            Logger.Error(nameof(SDataClient), nameof(GetBuildInfo), "Error calling GetVersion", e);
        }

        return res;
    }

    public async Task<T> ExecuteMethodAsync<T>(ExecuteMethodRequest request)
    {
        // Failures surface only as default(T) plus a log entry.
        T res = default;

        try
        {
            res = await GetJsonDataAsync<T, ExecuteMethodRequest>("ExecuteMethod", request);
        }
        catch (Exception ex)
        {
            Logger.Error(nameof(SDataClient), nameof(ExecuteMethodAsync), "Error calling ExecuteMethodAsync", ex);
        }

        return res;
    }

    public async Task<bool> IsAssemblyPresent(IsAssemblyPresentRequest request)
    {
        // false stands for both "absent" and "call failed", so CreateExecuteMethodRequestAsync
        // packs and re-reads the assembly in either case.
        bool res = false;

        try
        {
            res = await GetJsonDataAsync<bool, IsAssemblyPresentRequest>("IsAssemblyPresent", request);
        }
        catch (Exception ex)
        {
            Logger.Error(nameof(SDataClient), nameof(ExecuteMethodAsync), "Error calling IsAssemblyPresent", ex);
        }

        return res;
    }

    public async Task<ExecuteMethodRequest> CreateExecuteMethodRequestAsync<T>(string appName, string appExtensionFolder, string uniqueIdentifier, short shopId, string className, string methodName, T parameter)
    {
        // Each request starts with a GetVersion round trip; a null build, meaning that call
        // failed, ends here with null.
        BuildInfo buildInfo = await GetBuildInfo();

        if (buildInfo is null)
        {
            return null;
        }

        // The helper maps major, minor and revision to a version string; null means no match, and
        // the request is then null.
        string targetAppServerVersion = _sDataHelper.GetAppServerVersion(buildInfo.Major, buildInfo.Minor, buildInfo.Revision);
        if (targetAppServerVersion is null)
        {
            return null;
        }

        AppServerAssemblyArgs someArgs = _sDataHelper.GetAppServerAssemblyArgs(targetAppServerVersion, appName, appExtensionFolder);

        // The null-conditional also catches a null someArgs.
        if (someArgs?.AppPath == null || someArgs.AppServerPath == null || someArgs.IlRepackPath == null || someArgs.CombinedPaths == null)
        {
            // A missing AppServer file must abort the call before the first IsAssemblyPresent request.
            Logger.Error(nameof(SDataClient), nameof(CreateExecuteMethodRequestAsync),
                $"Could not resolve the AppServer assemblies for app '{appName}' and version " +
                $"'{targetAppServerVersion}'. The call '{className}.{methodName}' is skipped.");
            return null;
        }

        // get existing assembly info
        AssemblyInfo assemblyInfo = await _sDataHelper.GetAssemblyInfoAsync(targetAppServerVersion, someArgs.CombinedPaths, uniqueIdentifier, appName, false);

        // ask for existing assembly
        bool isAssemblyPresent = await IsAssemblyPresent(new IsAssemblyPresentRequest
        {
            AssemblyInfo = assemblyInfo
        });

        // The parameter is sent as the assembly-qualified name of the static type T plus its
        // System.Text.Json text; for example the string "A1" gets the ParameterValue "\"A1\"". A
        // null parameter gives a null Parameter.
        var methodParameter = parameter is not null
            ? new MethodParameter
            {
                ParameterType = typeof(T).AssemblyQualifiedName,
                ParameterValue = JsonSerializer.Serialize(parameter)
            }
            : null;

        // return existing request
        if (isAssemblyPresent)
        {
            // The assembly is already on the server, so nothing is packed and the info from the
            // first lookup is reused.
            var res = new ExecuteMethodRequest
            {
                AssemblyInfo = assemblyInfo,
                ClassName = className,
                MethodName = methodName,
                Parameter = methodParameter
            };

            return res;
        }

        // pack
        if (!await _sDataHelper.PackAppServerAssemblyAsync(someArgs))
        {
            // A packing failure is logged with the extension list and returns null, like the other
            // early exits.
            Logger.Error(nameof(SDataClient), nameof(CreateExecuteMethodRequestAsync),
                $"Merging the AppServer assembly for app '{appName}' failed (see the ilrepack output above). " +
                $"The call '{className}.{methodName}' is skipped. Extensions involved: " +
                $"{(someArgs.ExtensionNames.Length == 0 ? "<none>" : string.Join(", ", someArgs.ExtensionNames))}");
            return null;
        }        
        // The info is read again after packing, now with the last argument true; this second
        // result, not the first, goes into the request.
        assemblyInfo = await _sDataHelper.GetAssemblyInfoAsync(targetAppServerVersion, someArgs.CombinedPaths, uniqueIdentifier, appName, true);

        if (assemblyInfo == null)
        {
            // Unlike the other failures in this method, a null info after successful packing
            // throws instead of returning null.
            throw new InvalidOperationException($"Could not find assembly '{someArgs.AppName}'.");
        }

        // Proof that the AppServer assembly sent to Sage100 contains the extensions:
        var extensionsDescr = someArgs.ExtensionNames.Length == 0 ? "<none>" : string.Join(", ", someArgs.ExtensionNames);
        Logger.Info(nameof(SDataClient), nameof(CreateExecuteMethodRequestAsync),
            $"AppServer assembly (\"{assemblyInfo.UniqueIdentifier};{assemblyInfo.OLVersion};{assemblyInfo.AssemblyVersion};{assemblyInfo.Hash}\") packed with extensions: {extensionsDescr}");

        // create request for assembly info
        return new ExecuteMethodRequest
        {
            AssemblyInfo = assemblyInfo,
            ClassName = className,
            MethodName = methodName,
            Parameter = methodParameter
        };
    }

    async Task<T> GetJsonDataAsync<T, TValue>(string endpoint, TValue value)
    {
        try
        {
            string url = $"https://{_sDataConnection.BaseAddress}/sdata/ol/solvizoShopify/{_sDataConnection.Database};{_sDataConnection.Mandant}/$service/{endpoint}";
            var response = await _httpClient.PostAsJsonAsync(url, value);

            // On a non-success status the body is logged and default is returned.
            if (!response.IsSuccessStatusCode)
            {
                Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error calling {url}: {response.StatusCode} {response.ReasonPhrase}\n{await response.Content.ReadAsStringAsync()}");
                return default;
            }

            // The body is an SDataResponse whose Result holds the real payload as HTML-encoded
            // JSON text; for example {&quot;Major&quot;:9} decodes to {"Major":9} before it is
            // deserialized into T.
            var getVersionResponse = await response.Content.ReadFromJsonAsync<SDataResponse>();

            if (getVersionResponse is null)
            {
                Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error converting response to json: {response.StatusCode} {response.ReasonPhrase}\n{await response.Content.ReadAsStringAsync()}");
                return default;
            }

            var decodedString = HttpUtility.HtmlDecode(getVersionResponse.Result);
            // A blank or missing Result counts as a failure.
            if (string.IsNullOrWhiteSpace(decodedString))
            {
                Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error unescaping json: {response.StatusCode} {response.ReasonPhrase}\n{await response.Content.ReadAsStringAsync()}");
                return default;
            }
            try
            {
                // For value types such as bool the null check below never fires, so a JSON false
                // comes back just like a failure would.
                var bres = JsonSerializer.Deserialize<T>(decodedString);
                if (bres is null)
                {
                    Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error deserializing json: {response.StatusCode} {response.ReasonPhrase}\n{decodedString}");
                    return default;
                }

                return bres;
            }
            catch (Exception)
            {
                Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error deserializing json: {response.StatusCode} {response.ReasonPhrase}\n{decodedString}");
                return default;
            }
        }
        catch (Exception e)
        {
            // The outer catch turns transport errors, timeouts and body read errors into
            // default(T) as well.
            Logger.Error(nameof(SDataClient), nameof(GetJsonDataAsync), $"Error calling {endpoint}", e);
            return default;
        }
    }

    #region Helpers

    /// <summary>
    /// Runs on construction and on every shop change, rewriting the headers in place so repeated
    /// calls leave one value per header. Example: Username "user" and Password "pw" give "user:pw",
    /// which as UTF-8 in Base64 is "dXNlcjpwdw==", sent as Authorization: Basic dXNlcjpwdw==.
    /// </summary>
    static void SetDefaultHeaders(HttpClient httpClient, SDataConnection sDataConnection)
    {
        // Basic Authentication (username:password) Base64-encoded
        var authToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{sDataConnection.Username}:{sDataConnection.Password}"));

        httpClient.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authToken);

        var acceptJson = new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json");
        // The Contains check prevents a second application/json entry when the headers are set
        // again for another shop.
        if (!httpClient.DefaultRequestHeaders.Accept.Contains(acceptJson))
        {
            httpClient.DefaultRequestHeaders.Accept.Add(acceptJson);
        }

        // Add appends another value to an existing header, so each header is removed first.
        httpClient.DefaultRequestHeaders.Remove("X-ApplicationId");
        httpClient.DefaultRequestHeaders.Remove("X-ContextToken");
        httpClient.DefaultRequestHeaders.Remove("X-MachineName");
        httpClient.DefaultRequestHeaders.Remove("X-SAGE-CorrelationID");

        httpClient.DefaultRequestHeaders.Add("X-ApplicationId", "Abf");
        httpClient.DefaultRequestHeaders.Add("X-ContextToken", "Application");
        httpClient.DefaultRequestHeaders.Add("X-MachineName", Environment.MachineName);
        // The correlation ID is made once per header setup, not per request, so all calls for the
        // same shop share it.
        httpClient.DefaultRequestHeaders.Add("X-SAGE-CorrelationID", Guid.NewGuid().ToString());
    }

    #endregion
}
