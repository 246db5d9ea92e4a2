/*
 * Immutable record that pairs a CountryCode with a Besteuerungsart value for one Mandant and
 * ShopId. All values are set once in the constructor.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class CountryTaxationMapping
    {
        public short Mandant { get; private set; }
        public short ShopId { get; private set; }

        public string CountryCode { get; private set; }
        public short Besteuerungsart { get; private set; }
        public CountryTaxationMapping(short mandant, short shopId, string countryCode, short besteuerungsart)
        {
            Mandant = mandant;
            ShopId = shopId;

            CountryCode = countryCode;
            Besteuerungsart = besteuerungsart;
        }
    }
}
