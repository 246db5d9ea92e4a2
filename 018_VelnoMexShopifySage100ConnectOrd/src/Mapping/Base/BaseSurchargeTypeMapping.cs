/*
 * Holds one surcharge mapping for one Mandant: the constructor sets every value once and the
 * properties have private setters, so derived types cannot change them afterwards.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base
{
    public abstract class BaseSurchargeTypeMapping
    {
        public BaseSurchargeTypeMapping(short mandant, int zuschlagId, string zuschlagsart, short erloescode, string sachkonto, short steuerklasse)
        {
            Mandant = mandant;
            ZuschlagID = zuschlagId;
            Zuschlagsart = zuschlagsart;
            Erloescode = erloescode;
            Sachkonto = sachkonto;
            Steuerklasse = steuerklasse;
        }

        public short Mandant { get; private set; }

        public int ZuschlagID { get; private set; }

        public string Zuschlagsart { get; private set; }

        public short Erloescode { get; private set; }

        public string Sachkonto { get; private set; }

        public short Steuerklasse { get; private set; }
    }
}
