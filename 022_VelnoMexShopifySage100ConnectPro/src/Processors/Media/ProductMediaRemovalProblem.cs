/*
 * Pairs a TransferKey with a text description of one removal problem.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media
{
	internal record ProductMediaRemovalProblem(int TransferKey, string Description) { }
}
