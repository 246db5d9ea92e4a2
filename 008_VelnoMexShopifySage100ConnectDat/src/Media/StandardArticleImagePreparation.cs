/*
 * Acts as the fallback article image pipeline and accepts every shop. Preparation first hands one
 * Shopify id to the product media context, then asks the image file context to process file
 * changes. Each context is resolved lazily on first use. Separately, the code reports each source
 * file's last write time and length and opens source files for reading. Any I/O, permission,
 * argument or unsupported-path failure is treated as an unreadable file rather than an error.
 * State lookups test each distinct directory once, then probe only the files whose directory
 * exists.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Media;

/// <summary>
/// DE: Standard-Vorbereitung (KHKSammelmappen). Bereitet die Artikelbilder über den Produktmedien-Kontext vor und verarbeitet danach
/// die Bilddateiänderungen. EN: Standard pipeline (KHKSammelmappen): prepares the article images via the product media context and
/// then processes the image file changes.
/// </summary>
public class StandardArticleImagePreparation(
    System.Lazy<IProductMediaContext> productMediaContext,
    System.Lazy<IImageFileContext> imageFileContext) : IArticleImagePreparation
{
    private const short StandardPriority = 1000;

    /// <summary>
    /// Both contexts are lazy, so PrepareAsync never resolves the image file context and
    /// PrepareFilesAsync never resolves the product media context.
    /// </summary>
    private readonly System.Lazy<IImageFileContext> _imageFileContext = imageFileContext;
    private readonly System.Lazy<IProductMediaContext> _productMediaContext = productMediaContext;

    /// <summary>
    /// DE: Anzeigename.
    /// EN: Display name.
    /// </summary>
    public string Name => "Standard (KHKSammelmappen)";

    /// <summary>
    /// DE: Standard rangiert ganz unten - jede Spezialisierung hat Vorrang.
    /// EN: Standard has the lowest priority - every specialization takes precedence.
    /// </summary>
    public short Priority => StandardPriority;

    /// <summary>
    /// DE: Standard ist immer zuständig.
    /// EN: Standard is always responsible.
    /// </summary>
    public bool CanPrepare(short shopId) => true;

    /// <summary>
    /// DE: Der Speicher gilt immer als verfügbar.
    /// EN: The storage is always considered available.
    /// </summary>
    public Task<bool> IsStorageAvailableAsync(short shopId) => Task.FromResult(true);

    /// <summary>
    /// DE: Bereitet die Artikelbilder zur Shopify-ID vor.
    /// EN: Prepares the article images for the Shopify id.
    /// </summary>
    public Task PrepareAsync(short shopId, string shopifyId) => _productMediaContext.Value.PrepareArticleImagesAsync(shopId, shopifyId);

    /// <summary>
    /// DE: Bildverarbeitung danach - die Bilddateiänderungen verarbeiten.
    /// EN: Image processing afterwards - process the image file changes.
    /// </summary>
    public Task PrepareFilesAsync(short shopId) => _imageFileContext.Value.ProcessImageChangesAsync();

    /// <summary>
    /// DE: Dateizustand je Quelldatei (letzte Änderung und Größe); berücksichtigt werden nur lesbare Dateien in erreichbaren Verzeichnissen.
    /// EN: File state per source file (last write time and length); only readable files in reachable directories are considered.
    /// </summary>
    public Task<IReadOnlyDictionary<string, ImageFileState>> GetStatesAsync(short shopId, IReadOnlyCollection<string> sources)
    {
        // Keys compare case-insensitively, so "A.jpg" and "a.jpg" share one entry, matching the
        // case-insensitive de-duplication of the sources below.
        Dictionary<string, ImageFileState> states = new(StringComparer.OrdinalIgnoreCase);
        // Each distinct directory is probed once, so an unreachable folder costs one check rather
        // than one per file. Blank directory names never enter the set, so a bare file name
        // without a directory part is always skipped.
        HashSet<string> reachableDirectories = sources
            .Select(GetDirectory)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(IsDirectoryReachable)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (string source in sources.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!reachableDirectories.Contains(GetDirectory(source)))
            {
                continue;
            }
            // A missing, locked or unreadable file yields null and is left out of the result, so
            // callers see the file as absent instead of getting an exception.
            ImageFileState? state = TryReadState(source);
            if (state is not null)
            {
                states[source] = state;
            }
        }

        // All work is synchronous, and the returned task has already completed.
        return Task.FromResult<IReadOnlyDictionary<string, ImageFileState>>(states);
    }

    /// <summary>
    /// DE: Der Quelldatei-Stream. null, wenn sie nicht (mehr) lesbar ist.
    /// EN: The source file stream. null when it is no longer readable.
    /// </summary>
    public Task<Stream?> OpenReadAsync(short shopId, string source)
    {
        try
        {
            // The caller owns the returned stream and must dispose it; exceptions that
            // IsInaccessible does not match still propagate.
            return Task.FromResult<Stream?>(File.OpenRead(source));
        }
        catch (Exception exception) when (IsInaccessible(exception))
        {
            return Task.FromResult<Stream?>(null);
        }
    }

    private static ImageFileState? TryReadState(string path)
    {
        try
        {
            // Existence is checked first, so a missing file returns null without an exception. The
            // read-only open that follows only proves the file can be read and is disposed at
            // once. If another process holds the file for writing, that open throws and the method
            // returns null.
            FileInfo fileInfo = new(path);
            if (!fileInfo.Exists)
            {
                return null;
            }

            using FileStream _ = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return new ImageFileState(fileInfo.LastWriteTime, fileInfo.Length);
        }
        catch (Exception exception) when (IsInaccessible(exception))
        {
            return null;
        }
    }

    private static string GetDirectory(string source)
    {
        try
        {
            // GetDirectoryName yields null for a root path. That null becomes an empty string,
            // which GetStatesAsync filters out.
            return Path.GetDirectoryName(source) ?? "";
        }
        catch (ArgumentException)
        {
            return "";
        }
    }

    private static bool IsDirectoryReachable(string directory)
    {
        try
        {
            return Directory.Exists(directory);
        }
        catch (Exception exception) when (IsInaccessible(exception))
        {
            return false;
        }
    }

    /// <summary>
    /// Only these four exception types count as "not readable"; every other exception escapes to
    /// the caller.
    /// </summary>
    private static bool IsInaccessible(Exception exception) => exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException;
}
