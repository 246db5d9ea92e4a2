/*
 * Holds one voucher-type row for a tenant: a surcharge id plus Steuerklasse, Zuschlagsart,
 * Erloescode and Sachkonto values. Unlike the surcharge mappings, it does not derive from
 * BaseSurchargeTypeMapping, and it takes steuerklasse as its third argument rather than last.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class VoucherTypeMapping
    {
        public VoucherTypeMapping(short mandant, int zuschlagId, short steuerklasse, string zuschlagsart, short erloescode, string sachkonto)
        {
            Mandant = mandant;
            ZuschlagId = zuschlagId;
            Steuerklasse = steuerklasse;
            Zuschlagsart = zuschlagsart;
            Erloescode = erloescode;
            Sachkonto = sachkonto;
        }

        public short Mandant { get; private set; }
        public int ZuschlagId { get; private set; }
        public short Steuerklasse { get; private set; }
        public string Zuschlagsart { get; private set; }
        public short Erloescode { get; private set; }
        public string Sachkonto { get; private set; }
    }
}
