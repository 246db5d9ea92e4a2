/*
 * Passes all six constructor values unchanged to BaseSurchargeTypeMapping and adds no members of
 * its own. It differs from that base only by its type.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class SurchargeTaxationMapping : BaseSurchargeTypeMapping
    {
        public SurchargeTaxationMapping(short mandant, int zuschlagId, string zuschlagsart, short erloescode, string sachkonto, short steuerklasse)
            : base(mandant, zuschlagId, zuschlagsart, erloescode, sachkonto, steuerklasse)
        {
        }
    }
}
