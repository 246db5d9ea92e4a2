using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;

/// <summary>
/// Sets the image order of a product in Shopify after an image change of the
/// article has been submitted.
///
/// The target order is read per product and sent with the reorder call
/// (productReorderMedia). Ids of images that were just recreated are replaced
/// by their current Shopify ids.
///
/// A failed reorder is fatal for NOTHING. All images are in the shop, only
/// their order is not; the next image change of the article sets it again.
/// Because of this the whole straightening only logs.
/// </summary>
internal class ProductMediaOrderStraightener
{
    private readonly IProductMediaOrderContext _orderContext;
    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger<ProductMediaOrderStraightener> _logger;

    public ProductMediaOrderStraightener(IProductMediaOrderContext orderContext, IGraphQLClientFactory clientFactory, ILogger<ProductMediaOrderStraightener> logger)
    {
        _orderContext = orderContext;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    internal async Task StraightenAsync(short shopId, IReadOnlyCollection<string> productIds, IReadOnlyDictionary<string, string> rebuiltMediaIds, CancellationToken cancellationToken)
    {
        if (productIds.Count == 0)
        {
            return;
        }

        try
        {
            await SubmitAsync(shopId, productIds, rebuiltMediaIds, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "The image order could not be set for {Count} product(s) of shop {ShopId}. The images are in the shop, their order is not; it is set again with the next image change of the article.",
                productIds.Count, shopId);
        }
    }

    private async Task SubmitAsync(short shopId, IReadOnlyCollection<string> productIds, IReadOnlyDictionary<string, string> rebuiltMediaIds, CancellationToken cancellationToken)
    {
        var mediaIndices = await _orderContext.GetOrderedMediaIdsAsync(shopId, productIds);
        if (mediaIndices.Count == 0)
        {
            return;
        }

        var mediaClient = _clientFactory.GetProductMediaClient(shopId);

        var reordered = 0;
        foreach (var (productId, indices) in mediaIndices)
        {
            // For the order, the current Shopify id of a just recreated
            // image is the right id; stale ids Shopify no longer accepts
            // would make the whole reorder call fail.
            var targetOrder = ProductMediaUpdates.BuildTargetOrder(indices, rebuiltMediaIds)
                .Distinct(StringComparer.Ordinal)
                .ToArray();

            if (targetOrder.Length < 2)
            {
                continue;
            }

            var done = await mediaClient.ReorderProductMediaAsync(productId, targetOrder, cancellationToken);

            if (done)
            {
                reordered++;
            }
            else
            {
                // The images show the right content; only their order is
                // wrong in the gallery. The next image change sets it again.
                _logger.LogWarning("The image order of product {ProductId} could not be set. The images show the current content but stand in the wrong order in the gallery.",
                    productId);
            }
        }

        if (reordered > 0)
        {
            _logger.LogInformation("Set the image order of {Count} product(s) for shop {ShopId}.", reordered, shopId);
        }
    }
}
