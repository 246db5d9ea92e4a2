/*
 * Keeps the stored file timestamp and length of a shop's tracked images in line with what the
 * shop's image preparation currently observes. RunAsync picks one preparation through
 * ArticleImagePreparationSelector, awaits ImageStorageGate.EnsureAvailableAsync, then queries the
 * states of all row sources in one call. IsChanged decides for each row whether the stored and
 * observed values differ. Only those rows are copied with the observed values and written in one
 * WriteStatesAsync batch. Unresolved rows are counted and logged but keep their stored values.
 */
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;

/// <summary>
/// Resolves the stored image references through the preparation selected for the shop,
/// compares them against the recorded states and writes only the changed rows back.
/// It never uploads anything to Shopify.
/// </summary>
public class ImageFileStateSensor : IImageFileStateSensor
{
    private readonly IImageFileStateContext _context;
    private readonly ILogger<ImageFileStateSensor> _logger;
    private readonly IArticleImagePreparation[] _sources;

    public ImageFileStateSensor(
        IImageFileStateContext context,
        IEnumerable<IArticleImagePreparation> sources,
        ILogger<ImageFileStateSensor> logger)
    {
        _context = context;
        _sources = sources.ToArray();
        _logger = logger;
    }

    public async Task RunAsync(short shopId)
    {
        ImageFileStateRow[] rows = await _context.GetTrackedPathsAsync(shopId);

        // With no tracked rows it returns before a preparation is selected or the storage gate is
        // touched.
        if (rows.Length == 0)
        {
            return;
        }

        IArticleImagePreparation source = ArticleImagePreparationSelector.Select(_sources, shopId);

        await ImageStorageGate.EnsureAvailableAsync(source, shopId);

        IReadOnlyDictionary<string, ImageFileState> states =
            await source.GetStatesAsync(shopId, rows.Select(x => x.Quelle).ToArray());

        // Sources missing from the result count as unresolved, so 10 rows and 7 states give 3.
        int unresolved = rows.Length - states.Count;

        if (unresolved > 0)
        {
            _logger.LogWarning(
                "{Count} of {Total} tracked image(s) were not accessible via '{Source}'; their stored state stays untouched.",
                unresolved,
                rows.Length,
                source.Name);
        }

        // IsChanged runs first and drops any row whose source has no entry in states, so the
        // indexer in the following Select cannot miss a key. The with expression copies each kept
        // row and takes over only the observed timestamp and length.
        ImageFileStateRow[] changedRows = rows
            .Where(row => IsChanged(row, states))
            .Select(row => row with
            {
                FileLastWriteAt = states[row.Quelle].LastWriteAt,
                FileLength = states[row.Quelle].Length,
            })
            .ToArray();

        if (changedRows.Length == 0)
        {
            return;
        }

        int written = await _context.WriteStatesAsync(changedRows);

        _logger.LogInformation(
            "Image state sensor updated {Written} of {Total} tracked image(s) for shop {ShopId} via '{Source}'.",
            written,
            rows.Length,
            shopId,
            source.Name);
    }

    /// <summary>
    /// A row is changed when its file timestamp or length deviates from the
    /// observed file. Rows without a resolvable observation are never changed.
    /// </summary>
    internal static bool IsChanged(
        ImageFileStateRow row,
        IReadOnlyDictionary<string, ImageFileState> states)
    {
        if (!states.TryGetValue(row.Quelle, out ImageFileState observed))
        {
            return false;
        }

        // A null stored timestamp stays null and counts as a change against any non-null observed
        // value. A stored length of 2048 against an observed 4096 is also a change.
        DateTime? knownWriteAt = row.FileLastWriteAt is null
            ? null
            : ImageFileState.Normalize(row.FileLastWriteAt.Value);

        return knownWriteAt != observed.LastWriteAt
            || row.FileLength != observed.Length;
    }
}
