/*
 * Holds one order-type rule for a tenant and shop: a customer group and locale pair selects the
 * Belegart value. OrderTypeMappingProvider uses group 0 and locale "*" as wildcards in that pair.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class OrderTypeMapping
    {
        public OrderTypeMapping(short mandant, short shopId, int customerGroupId, string locale, string belegart)
        {
            Mandant = mandant;
            ShopId = shopId;
            CustomerGroupId = customerGroupId;
            Locale = locale;
            Belegart = belegart;
        }

        public short Mandant { get; private set; }
        public short ShopId { get; private set; }
        public int CustomerGroupId { get; private set; }
        public string Locale { get; private set; }
        public string Belegart { get; private set; }
    }
}
