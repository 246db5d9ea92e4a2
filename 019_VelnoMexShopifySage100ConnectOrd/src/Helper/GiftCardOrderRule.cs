using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper
{
    public static class GiftCardOrderRule
    {
        /// <summary>An order whose positions, of which it has at least one, are all gift cards.</summary>
        public static bool IsGiftCardOnlyOrder(OrderRequest order)
        {
            return order.Positions != null && order.Positions.Count > 0 && order.Positions.All(position => position.IsGiftCard);
        }
    }
}
