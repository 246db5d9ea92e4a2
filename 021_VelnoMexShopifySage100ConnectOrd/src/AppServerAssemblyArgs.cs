namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

/// <summary>
/// Inputs for merging the AppServer assembly; the client refuses to proceed while AppPath,
/// AppServerPath, IlRepackPath or CombinedPaths is null.
/// </summary>
public class AppServerAssemblyArgs
{
    public string AppName { get; set; }
    public string AppPath { get; set; }
    public string AppServerPath { get; set; }
    public string IlRepackPath { get; set; }
    /// <summary>
    /// Paths passed as a group when reading the assembly info, both before and after packing.
    /// </summary>
    public string[] CombinedPaths { get; set; }

    /// <summary>
    /// The ExtensionLibraries (full path), which are packed together with the app.
    /// </summary>
    public string[] ExtensionLibPaths { get; set; } = System.Array.Empty<string>();

    /// <summary>
    /// The names of the extensions, which are packed together with the app.
    /// Used for logging, so it is transparent which extension assemblies got
    /// merged into the AppServer assembly.
    /// </summary>
    public string[] ExtensionNames { get; set; } = System.Array.Empty<string>();
}
