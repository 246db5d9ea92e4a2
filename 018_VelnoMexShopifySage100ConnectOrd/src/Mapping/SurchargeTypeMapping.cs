/*
 * Extends BaseSurchargeTypeMapping with a short SurchargeId. The separate int zuschlagID parameter
 * is the one passed to the base, and surchargeId is kept only in this class.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class SurchargeTypeMapping : BaseSurchargeTypeMapping
    {
        public SurchargeTypeMapping(short mandant, short surchargeId, int zuschlagID, string zuschlagsart, short erloescode, string sachkonto, short steuerklasse)
            : base(mandant, zuschlagID, zuschlagsart, erloescode, sachkonto, steuerklasse)
        {
            SurchargeId = surchargeId;
        }

        public short SurchargeId { get; private set; }
    }
}
