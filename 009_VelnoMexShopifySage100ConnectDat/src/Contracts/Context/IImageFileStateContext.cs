/*
 * Reads the tracked image paths of a shop and writes image file state rows, returning an int.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using Sdk.Model.Media;

    public interface IImageFileStateContext
    {
        Task<ImageFileStateRow[]> GetTrackedPathsAsync(short shopId);
        Task<int> WriteStatesAsync(IReadOnlyCollection<ImageFileStateRow> rows);
    }
}
