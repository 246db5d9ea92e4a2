using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Media;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;

/// <summary>
/// A source of article-image bytes.
/// </summary>
public interface IArticleImagePreparation
{
    string Name { get; }

    /// <summary>
    /// Priority of this source.
    /// </summary>
    short Priority { get; }

    bool CanPrepare(short shopId);

    /// <summary>
    /// Whether this source's storage is reachable right now.
    /// </summary>
    Task<bool> IsStorageAvailableAsync(short shopId);

    /// <summary>
    /// Prepares the image bytes for the given Shopify id.
    /// </summary>
    Task PrepareAsync(short shopId, string shopifyId);

    /// <summary>Brings the whole store up to date.</summary>
    Task PrepareFilesAsync(short shopId);

    /// <summary>Per-source content state.</summary>
    Task<IReadOnlyDictionary<string, ImageFileState>> GetStatesAsync(short shopId, IReadOnlyCollection<string> sources);

    /// <summary>Opens a source's content for reading.</summary>
    Task<Stream> OpenReadAsync(short shopId, string source);
}
