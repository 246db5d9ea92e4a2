using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Media;

/// <summary>
/// One full read of what the file world currently holds for a shop: which
/// image files exist and in which state.
/// </summary>
public interface IImageFileStateSensor
{
    /// <summary>
    /// Reads the state of all image files of one shop.
    /// </summary>
    Task RunAsync(short shopId);
}
