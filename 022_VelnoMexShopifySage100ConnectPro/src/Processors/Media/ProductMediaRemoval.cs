/*
 * Groups the media IDs to remove under one product ID.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media
{
	internal record ProductMediaRemoval(string ProductId, string[] MediaIds) { }
}
