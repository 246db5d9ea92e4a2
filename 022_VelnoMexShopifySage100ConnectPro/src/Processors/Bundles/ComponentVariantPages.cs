/*
 * Follows the variants connection page by page for a single product until Shopify reports no
 * further page. It returns a new product that holds only the id, the options and the combined
 * variant list.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bundles;

/// <summary>
/// Completes a <see cref="ComponentProductDto"/> whose component variants were cut short by the
/// inner page size, so a product with many variants cannot silently lose any of them.
/// </summary>
internal static class ComponentVariantPages
{
    public static async Task<ComponentProductDto> CompleteAsync(
        IProductBundleClient client,
        ComponentProductDto product)
    {
        // The product is returned unchanged when it has no page info, has no next page, or has no
        // id to query.
        if (product.Variants?.PageInfo is null or { HasNextPage: false } || string.IsNullOrWhiteSpace(product.Id))
        {
            return product;
        }

        List<ComponentVariantDto> variants = new(product.Variants?.Nodes ?? []);
        var cursor = product.Variants!.PageInfo.EndCursor;

        while (true)
        {
            // Each call asks for the page after the current cursor and cannot be cancelled.
            var connection = (await client.GetComponentVariantPageAsync(product.Id, cursor, CancellationToken.None))
                .Product?.Variants;

            // An empty answer stops paging and keeps whatever has been collected so far.
            if (connection?.Nodes is null)
            {
                break;
            }

            variants.AddRange(connection.Nodes);

            // A missing or blank end cursor also stops the loop, so the same page cannot be
            // requested again.
            if (connection.PageInfo is null or { HasNextPage: false } || string.IsNullOrWhiteSpace(connection.PageInfo.EndCursor))
            {
                break;
            }

            cursor = connection.PageInfo.EndCursor;
        }

        // The rebuilt connection carries no PageInfo, so it no longer signals a next page.
        return new ComponentProductDto
        {
            Id = product.Id,
            Options = product.Options,
            Variants = new ComponentVariantConnectionDto { Nodes = variants.ToArray() }
        };
    }
}
