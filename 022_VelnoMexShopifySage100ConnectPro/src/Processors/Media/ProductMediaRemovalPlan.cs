/*
 * Collects planned removals alongside two problem lists, one for media missing from Shopify, one
 * unresolved.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media {
    internal record ProductMediaRemovalPlan(
        ProductMediaRemoval[] Removals,
        ProductMediaRemovalProblem[] NotInShopify,
        ProductMediaRemovalProblem[] Unresolved
    );
}
