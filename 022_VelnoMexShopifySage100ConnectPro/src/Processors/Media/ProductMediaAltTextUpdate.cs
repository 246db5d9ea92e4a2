/*
 * Describes one alt-text change for a single media item on a product.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media
{
	internal record ProductMediaAltTextUpdate(int TransferKey, string ProductId, string MediaId, string AltText) { }
}
