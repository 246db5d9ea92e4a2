/*
 * Immutable result that pairs the fixed-price inputs to send with two tallies of skipped variants.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

internal sealed record CatalogPriceCollection(
    IReadOnlyList<PriceListFixedPriceInput> Prices,
    int VariantsMissingInShop,
    int VariantsWithoutSagePrice);
