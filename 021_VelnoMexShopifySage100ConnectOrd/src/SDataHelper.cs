/*
 * Finds the app-server build folder for a requested version, gathers its DLLs plus the
 * best-matching build of each extension, and runs ilrepack.exe to merge them into
 * AppServer\<prefix><appName>.dll, which GetAssemblyInfoAsync later reads back. Callers go in
 * order: GetAppServerVersion gives the version string, GetAppServerAssemblyArgs turns it into an
 * args object, PackAppServerAssemblyAsync consumes that object, and GetAssemblyInfoAsync reports
 * on the result. Folder lookups go through the injected IFileProvider with paths relative to its
 * root, while packing builds absolute paths from AppContext.BaseDirectory, so both must point at
 * the same folder. Extensions that are missing, unmatched or invalid are logged and skipped rather
 * than failing the whole pack.
 */
using System.Collections;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using Sage100Connect.OrderService.SData.Sdk.Contracts;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

public class SDataHelper : ISDataHelper
{
    /// <summary>
    /// Prefix of the merged output file name; PackAppServerAssemblyAsync writes
    /// AppServer\&lt;prefix&gt;&lt;AppName&gt;.dll and GetAssemblyInfoAsync looks for exactly the
    /// same name.
    /// </summary>
    private const string AppNamePrefix = "solvizo.Redwood.Connectivity.OfficeLineCommunication.AppServer.";
    /// <summary>
    /// Subfolder searched for ILRepack /lib directories, both under the app version folder and
    /// under each extension's version folder.
    /// </summary>
    private const string IlRepackLibFolder = "ILRepackLib";
    private const string ManifestFileName = "extension.json";
    /// <summary>
    /// Manifest properties bind regardless of JSON casing, so "systemName" and "SystemName" both
    /// fill SystemName.
    /// </summary>
    private static readonly JsonSerializerOptions ManifestJsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Rooted at the application base directory by AddSDataClient; PhysicalPath values from it are
    /// used for direct File and FileVersionInfo access.
    /// </summary>
    private readonly IFileProvider _fileProvider;

    public SDataHelper(IFileProvider fileProvider)
    {
        _fileProvider = fileProvider;
    }

    /// <summary>
    /// Returns major.minor.R, where R is the highest revision folder under AppServer\OrderService
    /// that has exactly the given major and minor and a revision not above the requested one.
    /// Otherwise it returns null and logs an error at the first failing step. Example: folders
    /// 8.1.2, 8.1.4, 8.1.9 and 8.2.0 with request 8.1.5 give "8.1.4".
    /// </summary>
    public string GetAppServerVersion(int major, int minor, int revision)
    {
        // Get all major version folders
        var majorVersionDirectories = _fileProvider
            .GetDirectoryContents("AppServer")
            .Where(x => x.IsDirectory)
            .Select(x => x.Name)
            .ToArray();


        if (!majorVersionDirectories.Any())
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                $"No folders found in AppServer.");
            return null;
        }

        // Only a folder named OrderService (any case) is accepted; the major argument plays no
        // part in this lookup.
        var majorVersion = majorVersionDirectories.FirstOrDefault(x =>
            x.Equals("OrderService", StringComparison.OrdinalIgnoreCase));

        if (majorVersion is null)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                $"No OrderService folder found in AppServer.");
            return null;
        }

        // Get all minor version folders
        var minorVersionDirectories = _fileProvider
            .GetDirectoryContents(Path.Combine("AppServer", "OrderService"))
            .Where(x => x.IsDirectory)
            .Select(x => x.Name)
            .ToArray();

        if (!minorVersionDirectories.Any())
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                "No folders found in AppServer\\OrderService.");
            return null;
        }

        // Convert to versions
        var possibleVersions = minorVersionDirectories.Select(ParseVersion).Where(x => x is not null).ToList();

        // Filter major version folders to get only the correct major version
        var correctMajor = possibleVersions.Where(x => x[0] == major).ToArray();

        // Only subfolder names of three dot-separated integers count as versions; a name such as
        // "backup" is skipped.
        if (!correctMajor.Any())
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                $"No folders found for major version {major}.");
            return null;
        }

        // Filter minor version folders to get the correct minor version
        var correctMinor = correctMajor.Where(x => x[1] == minor).ToArray();

        if (!correctMinor.Any())
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                $"No folders found for minor version {minor} or lower.");
            return null;
        }

        // Take the highest revision that is not above the requested revision
        var correctRevision = correctMinor
            .Where(x => x[2] <= revision)
            .MaxBy(x => x[2])?[2];

        // When every matching revision is above the request, Where leaves nothing, MaxBy returns
        // null, and the null-conditional index leaves correctRevision without a value.
        if (!correctRevision.HasValue)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerVersion),
                $"No folders found for revision {revision} or lower.");
            return null;
        }

        // Major and minor come from the arguments and the revision from the parsed int, so a
        // folder named 8.1.04 yields "8.1.4".
        return $"{major}.{minor}.{correctRevision}";
    }

    /// <summary>
    /// Checks the tool, the AppServer folder, the version folder and its DLLs in that order,
    /// returning null with an error logged at the first missing piece. It then collects the quoted
    /// input paths and /lib switches for PackAppServerAssemblyAsync. The version folder is
    /// AppServer\appName\targetAppServerVersion, so the version string must equal a folder name
    /// exactly.
    /// </summary>
    public AppServerAssemblyArgs GetAppServerAssemblyArgs(string targetAppServerVersion, string appName,
        string appExtensionFolder)
    {
        var ilRepackPath = Path.Combine("tools", "ilrepack.exe");

        // Check if ilrepack exists
        if (!_fileProvider.GetFileInfo(ilRepackPath).Exists)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerAssemblyArgs),
                "Could not find ilrepack.exe in tools\\.");
            return null;
        }

        // Check if AppServer dir exists
        if (!_fileProvider.GetDirectoryContents("AppServer").Exists)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerAssemblyArgs),
                $"Could not find AppServer.");
            return null;
        }

        // Check and get all assemblies in the target version
        var appPath = Path.Combine("AppServer", appName, targetAppServerVersion);
        var appFolder = _fileProvider.GetDirectoryContents(appPath);

        if (!appFolder.Exists)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerAssemblyArgs),
                $"Could not find AppServer\\{appName}\\{targetAppServerVersion}.");
            return null;
        }

        // Only the top level of the version folder is scanned, and the suffix test is
        // case-sensitive, so "X.DLL" is not picked up. PhysicalPath is taken because ilrepack
        // needs real file paths.
        var assemblyPaths = appFolder
            .Where(x => x.Name.EndsWith(".dll"))
            .Select(x => x.PhysicalPath)
            .ToArray();


        if (!assemblyPaths.Any())
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(GetAppServerAssemblyArgs),
                $"Could not find any dlls in AppServer\\{targetAppServerVersion}\\{appName}.");
            return null;
        }

        // Check optional extension dir
        var validExtensions = GetValidExtensions("AppServer", appExtensionFolder, targetAppServerVersion);
        // For each extension, in folder enumeration order, this yields the entry assembly and then
        // each dependency that exists. Warnings for missing dependencies are logged when ToArray
        // runs.
        var extensionPaths = validExtensions
            .SelectMany(GetExtensionAssemblyPaths)
            .ToArray();

        // ILRepack libs of extensions
        var extensionLibPaths = validExtensions
            .Select(x => "/lib:\"" + Path.Combine(x.DirectoryPath, IlRepackLibFolder) + "\"")
            .ToArray();

        // Combine both lists
        var combinedPaths = assemblyPaths
            .Concat(extensionPaths)
            .GroupBy(Path.GetFileName).Select(x => "\"" + x.First() + "\"")
            .ToArray();

        // CombinedPaths keeps each file name once, taking the first occurrence. App DLLs precede
        // extension DLLs, so if both the app folder and an extension contain Common.dll, the app's
        // copy is used. The name match is case-sensitive, and each path is wrapped in quotes for
        // the command line. Each extension contributes /lib:"<version folder>\ILRepackLib" whether
        // or not that folder exists.
        return new AppServerAssemblyArgs
        {
            AppName = appName,
            AppPath = appPath,
            AppServerPath = "AppServer",
            IlRepackPath = ilRepackPath,
            CombinedPaths = combinedPaths,
            ExtensionLibPaths = extensionLibPaths,
            ExtensionNames = validExtensions.Select(x => x.SystemName).ToArray()
        };
    }

    /// <summary>
    /// Reads all valid extension manifests from the extensions folder,
    /// one version directory per extension (best match for the target version).
    /// </summary>
    private ExtensionManifest[] GetValidExtensions(string appServerPath, string appExtensionFolder,
        string targetAppServerVersion)
    {
        // A null or blank folder name means no extensions, the same as a missing extensions
        // folder.
        if (string.IsNullOrWhiteSpace(appExtensionFolder))
        {
            return [];
        }

        var extensionsPath = Path.Combine(appServerPath, appExtensionFolder);

        if (!_fileProvider.GetDirectoryContents(extensionsPath).Exists)
        {
            Core.Sdk.Logging.Logger.Debug(nameof(ISDataHelper), nameof(GetValidExtensions),
                $"No extension folder '{extensionsPath}' found, continuing without extensions.");
            return [];
        }

        var manifests = new List<ExtensionManifest>();

        // Extensions whose manifest fails to read are left out, so the result holds only
        // extensions with a valid manifest and an existing entry assembly.
        foreach (var versionDirectory in GetExtensionVersionDirectories(extensionsPath, targetAppServerVersion))
        {
            var manifest = ReadManifest(versionDirectory);
            if (manifest is not null)
            {
                manifests.Add(manifest);
            }
        }

        return manifests.ToArray();
    }

    /// <summary>
    /// Per extension exactly one version directory is returned: the one with the same
    /// major.minor and the highest build that is not newer than the target version.
    /// </summary>
    private IEnumerable<IFileInfo> GetExtensionVersionDirectories(string extensionsPath,
        string targetAppServerVersion)
    {
        // A target that does not parse, such as "8.1", yields no extensions and logs no warning.
        var targetVersion = ParseVersion(targetAppServerVersion);
        if (targetVersion is null)
        {
            yield break;
        }

        var extensionDirectories = _fileProvider
            .GetDirectoryContents(extensionsPath)
            .Where(x => x.IsDirectory);

        // Evaluated lazily: extension folders are enumerated, and skip warnings logged, only as
        // the caller's foreach advances.
        foreach (var extensionDirectory in extensionDirectories)
        {
            var versionDirectory = GetBestMatchingVersionDirectory(Path.Combine(extensionsPath,
                extensionDirectory.Name), targetVersion);

            if (versionDirectory is null)
            {
                Core.Sdk.Logging.Logger.Warn(nameof(ISDataHelper), nameof(GetExtensionVersionDirectories),
                    $"Extension '{extensionDirectory.Name}' has no build for AppServer version " +
                    $"'{targetAppServerVersion}', extension skipped.");
                continue;
            }

            yield return versionDirectory;
        }
    }

    /// <summary>
    /// Returns the version directory with the same major.minor as the target version
    /// and the highest build that is not newer than the target version (semantic versions only).
    /// </summary>
    private IFileInfo GetBestMatchingVersionDirectory(string extensionDirectoryPath, int[] targetVersion)
    {
        // Example with target 8.1.5 and folders 8.1.3, 8.1.5, 8.1.7, 8.2.0 and "latest": "latest"
        // is skipped as unparsable, 8.1.7 and 8.2.0 are not candidates, and 8.1.5 beats 8.1.3. If
        // nothing qualifies, the result is null.
        var versionDirectories = _fileProvider
            .GetDirectoryContents(extensionDirectoryPath)
            .Where(x => x.IsDirectory);

        IFileInfo best = null;
        // Starting at -1 lets a build 0 folder qualify. A later equal build fails the <= test, so
        // when two names parse to the same build (8.1.3 and 8.1.03) the one enumerated first wins.
        var bestBuild = -1;

        foreach (var versionDirectory in versionDirectories)
        {
            var version = ParseVersion(versionDirectory.Name);
            if (version is null)
            {
                continue;
            }

            var isCandidate = version[0] == targetVersion[0] &&
                              version[1] == targetVersion[1] &&
                              version[2] <= targetVersion[2];

            if (!isCandidate || version[2] <= bestBuild)
            {
                continue;
            }

            best = versionDirectory;
            bestBuild = version[2];
        }

        return best;
    }

    private static int[] ParseVersion(string version)
    {
        var parts = version.Split('.');
        if (parts.Length != 3)
        {
            return null;
        }

        var result = new int[3];
        for (var i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], out result[i]))
            {
                return null;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns a manifest only when the folder has a physical path, extension.json exists and
    /// deserializes with SystemName and EntryAssembly set, and the entry assembly file exists.
    /// Every other outcome returns null so the extension is skipped.
    /// </summary>
    private static ExtensionManifest ReadManifest(IFileInfo versionDirectory)
    {
        // physicalPath is only set for file system based providers,
        // which is always the case for the runtime AppServer folder
        var directoryPath = versionDirectory.PhysicalPath;
        // A folder without a physical path is skipped without any log entry.
        if (string.IsNullOrEmpty(directoryPath))
        {
            return null;
        }

        var manifestPath = Path.Combine(directoryPath, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            Core.Sdk.Logging.Logger.Warn(nameof(ISDataHelper), nameof(ReadManifest),
                $"No '{ManifestFileName}' found in '{directoryPath}', extension skipped.");
            return null;
        }

        try
        {
            var manifest = JsonSerializer.Deserialize<ExtensionManifest>(File.ReadAllText(manifestPath),
                ManifestJsonOptions);

            if (manifest is null || string.IsNullOrWhiteSpace(manifest.SystemName) ||
                string.IsNullOrWhiteSpace(manifest.EntryAssembly))
            {
                Core.Sdk.Logging.Logger.Warn(nameof(ISDataHelper), nameof(ReadManifest),
                    $"Invalid manifest '{manifestPath}' (systemName or entryAssembly missing), extension skipped.");
                return null;
            }

            // Set before EntryAssemblyPath is checked, and kept for later use: the dependency
            // paths and the extension's ILRepackLib /lib switch are both built from it.
            manifest.DirectoryPath = directoryPath;

            // Relative paths are resolved against the extension version folder only, on purpose.
            // Do not add a fallback to the extensions root: extensions have to be self-contained.
            if (!File.Exists(manifest.EntryAssemblyPath))
            {
                Core.Sdk.Logging.Logger.Warn(nameof(ISDataHelper), nameof(ReadManifest),
                    $"Entry assembly '{manifest.EntryAssemblyPath}' of extension '{manifest.SystemName}' " +
                    $"not found, extension skipped.");
                return null;
            }

            return manifest;
        }
        catch (Exception ex)
        {
            // Catches JSON syntax errors and file read failures alike, so one broken manifest
            // skips only its own extension.
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(ReadManifest),
                $"Could not read manifest '{manifestPath}', extension skipped.", ex);
            return null;
        }
    }

    /// <summary>
    /// Returns the entry assembly of an extension followed by its dependencies,
    /// excluding dependencies that do not exist on disk.
    /// </summary>
    private static IEnumerable<string> GetExtensionAssemblyPaths(ExtensionManifest manifest)
    {
        // The entry assembly is not checked for existence here because ReadManifest already
        // required it.
        yield return manifest.EntryAssemblyPath;

        foreach (var dependency in manifest.Dependencies)
        {
            var dependencyPath = Path.Combine(manifest.DirectoryPath, dependency);

            // Dependencies are resolved relative to the version folder; a missing one is dropped
            // with a warning and the remaining ones are still returned.
            if (!File.Exists(dependencyPath))
            {
                Core.Sdk.Logging.Logger.Warn(nameof(ISDataHelper), nameof(GetExtensionAssemblyPaths),
                    $"Dependency '{dependency}' of extension '{manifest.SystemName}' not found, ignored.");
                continue;
            }

            yield return dependencyPath;
        }
    }

    /// <summary>
    /// Reads the merged file that PackAppServerAssemblyAsync writes, returning null when it does
    /// not exist. AssemblyVersion is its file version. With loadAssemblyContent false, only
    /// metadata and a size/write-time fingerprint hash are returned; otherwise the whole file is
    /// also returned as Base64.
    /// </summary>
    public async Task<Sage100Connect.OrderService.SData.Standard.Sdk.Models.AssemblyInfo>
        GetAssemblyInfoAsync(string targetAppServerVersion, IEnumerable<string> loadedAssemblies,
            string uniqueIdentifier, string appName, bool loadAssemblyContent = true)
    {
        // This fails if we are not using a physical file provider, ensure we do in startup
        var path = Path.Combine("AppServer", $"{AppNamePrefix}{appName}.dll");
        var appFile = _fileProvider.GetFileInfo(path);

        if (!appFile.Exists)
        {
            return null;
        }

        // FileVersionInfo and File.OpenRead need PhysicalPath, which is filled because
        // AddSDataClient registers a PhysicalFileProvider.
        var assemblyVersion = FileVersionInfo.GetVersionInfo(appFile.PhysicalPath).FileVersion;

        if (!loadAssemblyContent)
        {
            return new Sage100Connect.OrderService.SData.Standard.Sdk.Models.AssemblyInfo
            {
                UniqueIdentifier = uniqueIdentifier,
                OLVersion = targetAppServerVersion,
                AssemblyVersion = assemblyVersion,
                Hash = GetAssembliesFingerprint(loadedAssemblies)
            };
        }

        var asm = File.OpenRead(appFile.PhysicalPath);
        // The stream is disposed when the method returns, after its bytes have been read.
        await using var stream = asm;
        var content = GetAssemblyBytes(stream);
        // Both branches hash the same fingerprint, so one state gives one hash.
        var contentString = Convert.ToBase64String(content);

        return new Sage100Connect.OrderService.SData.Standard.Sdk.Models.AssemblyInfo
        {
            UniqueIdentifier = uniqueIdentifier,
            OLVersion = targetAppServerVersion,
            AssemblyVersion = assemblyVersion,
            AssemblyContent = contentString,
            Hash = GetAssembliesFingerprint(loadedAssemblies)
        };
    }

    /// <summary>
    /// Quotes from CombinedPaths are stripped so the paths open as files. Sorting
    /// case-insensitively makes the hash independent of input order: "B.dll","a.dll" and
    /// "a.dll","B.dll" hash the same.
    /// </summary>
    private static string GetAssembliesFingerprint(IEnumerable<string> loadedAssemblies)
    {
        var fingerprints = loadedAssemblies
            .Select(x => x.Trim('"'))
            .Order(StringComparer.OrdinalIgnoreCase)
            .Select(GetAssemblyFingerprint);

        return GetHash(string.Join(";", fingerprints));
    }

    /// <summary>
    /// The fingerprint must change whenever an assembly content changes, while ilrepack
    /// shortly locks and rewrites the assemblies when packing the entire AppServer assembly.
    /// That is why the size and last write time of the assembly are used instead of its content.
    /// </summary>
    private static string GetAssemblyFingerprint(string assemblyPath)
    {
        var fileInfo = new FileInfo(assemblyPath);

        if (!fileInfo.Exists)
        {
            // A missing file still contributes its bare path, so the hash still changes when a
            // file appears or disappears.
            return assemblyPath;
        }

        // Example: C:\app\A.dll with 20480 bytes becomes C:\app\A.dll|20480|<ticks>. Rewriting the
        // file with identical content still changes the ticks and therefore the hash.
        return $"{assemblyPath}|{fileInfo.Length}|{fileInfo.LastWriteTimeUtc.Ticks}";
    }

    /// <summary>
    /// Computes SHA-1 over the UTF-8 bytes and encodes it as Base64; the 20-byte digest always
    /// gives a 28-character string.
    /// </summary>
    private static string GetHash(string input)
    {
        using var algorithm = SHA1.Create();
        var hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Rewinds, then reads the whole stream in a single Read call. The stream must report Length,
    /// and a short read throws instead of returning a truncated array.
    /// </summary>
    private static byte[] GetAssemblyBytes(Stream asmStream)
    {
        var buf = new byte[asmStream.Length];
        asmStream.Seek(0, SeekOrigin.Begin);
        var bytesRead = asmStream.Read(buf, 0, buf.Length);
        if (bytesRead != buf.Length)
        {
            throw new Exception("Could not read assembly content.");
        }

        return buf;
    }

    /// <summary>
    /// Builds one ilrepack command line from the args object and waits for the process to exit.
    /// Returns true only when the process starts and exits with code 0; stdout is logged, and
    /// stderr too on failure.
    /// </summary>
    public async Task<bool> PackAppServerAssemblyAsync(AppServerAssemblyArgs appServerAssemblyArgs)
    {
        // Get version from first solvizo.Redwood assembly or default it to 1.0.0.0
        var version = "1.0.0.0";
        // CombinedPaths entries are quoted, so the quotes are removed before the file is opened.
        // With no match, or a missing file, the version stays 1.0.0.0.
        var assemblyPath = appServerAssemblyArgs.CombinedPaths?
            .FirstOrDefault(x => x.Contains("solvizo.Redwood."))?.Trim('"');

        if (assemblyPath != null)
        {
            var fileInfo = new FileInfo(assemblyPath);
            if (fileInfo.Exists)
            {
                version = FileVersionInfo.GetVersionInfo(fileInfo.FullName).FileVersion;
            }
        }

        // Create and start ilrepack process
        var args = new StringBuilder();
        // Arguments go in this order: version, the app's ILRepackLib folder, one /lib per
        // extension, the output file, then the input assemblies. ILRepack treats the first input
        // as the primary assembly, and app DLLs come before extension DLLs.
        args.Append($"/ver:{version}");
        args.Append($" /lib:\"{Path.Combine(AppContext.BaseDirectory, appServerAssemblyArgs.AppPath ?? "", IlRepackLibFolder)}\"");

        // Extensions append their needed libraries here
        args.Append($" {string.Join(" ", appServerAssemblyArgs.ExtensionLibPaths)}");
        // This output path is the same file GetAssemblyInfoAsync reads.
        args.Append($" /out:\"{Path.Combine(AppContext.BaseDirectory, appServerAssemblyArgs.AppServerPath, AppNamePrefix + appServerAssemblyArgs.AppName + ".dll")}\"");
        args.Append($" {string.Join(" ", appServerAssemblyArgs.CombinedPaths)}");
        var arguments = args.ToString();

        var startInfo = new ProcessStartInfo
        {
            FileName = Path.Combine(AppContext.BaseDirectory, appServerAssemblyArgs.IlRepackPath),
            Arguments = arguments,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.Combine(AppContext.BaseDirectory, appServerAssemblyArgs.AppPath)
        };

        Process process;
        try
        {
            process = Process.Start(startInfo);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // ilrepack.exe is a Windows program; elsewhere it cannot be started.
            process = null;
        }

        if (process == null)
        {
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(PackAppServerAssemblyAsync),
                $"Could not start ilrepack.exe with args {arguments}");
            return false;
        }

        // Standard error is read while standard output is read to the end before waiting, so the
        // process blocks on neither pipe.
        var stdErrTask = process.StandardError.ReadToEndAsync();
        var stdOut = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();

        // If exit code is 0 it was successful, otherwise an error occurred
        if (process.ExitCode == 0)
        {
            Core.Sdk.Logging.Logger.Info(nameof(ISDataHelper), nameof(PackAppServerAssemblyAsync),
                $"ilrepack.exe packed AppServer assembly with args {arguments} successfully.\n\n\nStdOut: {stdOut}");
            return true;
        }
        else
        {
            var stdErr = await stdErrTask;
            Core.Sdk.Logging.Logger.Error(nameof(ISDataHelper), nameof(PackAppServerAssemblyAsync),
                $"Error: ilrepack.exe exited with code {process.ExitCode}.\n\n\n StdOut: {stdOut}" +
                $"\n\n\nStderr: {stdErr}\n\n\nArgs: {arguments}");
        }

        return false;
    }
}
