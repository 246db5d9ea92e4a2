using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;
using Sagede.OfficeLine.Wawi.BelegEngine;
using System;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper
{
    public static class OrderVoucherHelper
    {
        /// <summary>
        /// Books the part of the vouchers that the document discount could not take - the positions
        /// are used up - against the document's surcharges: one negative surcharge per surcharge it
        /// reduces, of the voucher surcharge type mapped to that surcharge's tax class.
        /// </summary>
        /// <returns><c>false</c> if a tax class has no voucher surcharge type or the vouchers exceed the surcharges.</returns>
        public static bool SetVoucherDiscountAsSurcharge(Beleg beleg, OrderRequest order, Proxy mappingProviderProxy, decimal remainingVoucherAmount)
        {
            foreach (var surcharge in beleg.Zuschlaege.Where(zuschlag => zuschlag.Zuschlagsbetrag > 0m).ToList())
            {
                if (remainingVoucherAmount <= 0m)
                    break;

                var mapping = mappingProviderProxy.GetVoucherSurchargeMapping(surcharge.Steuerklasse);
                if (mapping == null)
                {
                    Logger.Error(nameof(OrderVoucherHelper), nameof(SetVoucherDiscountAsSurcharge), OrderHelper.CreateOrderMessage(order, $"No voucher surcharge type for tax class {surcharge.Steuerklasse}"));
                    return false;
                }

                var amount = Math.Min(remainingVoucherAmount, surcharge.Zuschlagsbetrag);
                beleg.Zuschlaege.Add(new BelegZuschlag(beleg)
                {
                    Handle = mapping.ZuschlagId,
                    Zuschlagsart = mapping.Zuschlagsart,
                    Kontocode = mapping.Erloescode,
                    Sachkonto = mapping.Sachkonto,
                    Steuerklasse = mapping.Steuerklasse,
                    SteuerPeriode = beleg.Steuerperiode,
                    Zuschlagsbetrag = -amount,
                    ZuschlagsbetragIntern = -amount
                });
                remainingVoucherAmount -= amount;
            }

            if (remainingVoucherAmount > 0m)
            {
                Logger.Error(nameof(OrderVoucherHelper), nameof(SetVoucherDiscountAsSurcharge), OrderHelper.CreateOrderMessage(order, $"Vouchers exceed the document total by {remainingVoucherAmount}"));
                return false;
            }

            return true;
        }
    }
}
