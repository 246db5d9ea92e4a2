/*
 * Pairs a tax class id with a Steuerklasse value for one tenant. All three values are set only by
 * the constructor.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class TaxClassMapping
    {
        public TaxClassMapping(short mandant, short taxClassId, short steuerklasse)
        {
            Mandant = mandant;
            TaxClassId = taxClassId;
            Steuerklasse = steuerklasse;
        }

        public short Mandant { get; private set; }
        public short TaxClassId { get; private set; }
        public short Steuerklasse { get; private set; }
    }
}
