/*
 * Adds the order's surcharges and its shipping costs to a Beleg as BelegZuschlag entries. A
 * regular surcharge gets its type mapping from its SurchargeId. Shipping gets its mapping from a
 * mapping id in the shop settings. Both then go through the same path: the tax class is looked up
 * from the tax rate and the shipping country, the entry is built and refreshed, and the order's
 * amounts are copied onto it. Each failure is logged and turns into a false result; a tax-class
 * mismatch or a failed refresh only logs a warning.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Base;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing
{
    public class SurchargeProcessor : OrderProcessorBase
    {
        public SurchargeProcessor(IOfficeLine officeLineData)
            : base(officeLineData)
        {
        }

        public bool AddSurcharges(Beleg beleg, OrderRequest order)
        {
            if (order.Surcharges == null || order.Surcharges.Count == 0)
            {
                return true;
            }

            // The non-short-circuit &= attempts every surcharge even after a failure. For three
            // surcharges where the second is unknown, the first and third are added and the result
            // is false.
            var success = true;

            foreach (var surcharge in order.Surcharges)
            {
                success &= SetSurcharge(beleg, order, surcharge);
            }

            return success;
        }

        public bool AddShipping(Beleg beleg, OrderRequest orderRequest)
        {
            if (orderRequest.ShippingCosts == null)
            {
                return true;
            }

            // If no type mapping exists for this id, the inner SetSurcharge logs a warning and
            // returns null, which makes this method return false.
            var shippingCostMappingId = SettingManager.Instance(orderRequest.ShopId).GetInt16(Settings.SHIPING_COSTS_MAPPING_ID);
            var shippingCostTaxMapping = MappingProviderProxy.GetSurchargeTaxation(shippingCostMappingId);

            return SetSurcharge(beleg, orderRequest, orderRequest.ShippingCosts, shippingCostTaxMapping) != null;
        }

        private bool SetSurcharge(Beleg beleg, OrderRequest order, OrderSurcharge surcharge)
        {
            var typeMapping = MappingProviderProxy.GetSurchargeType(surcharge.SurchargeId);
            if (typeMapping == null)
            {
                Logger.Error("OrderProcessor", "SetSurcharge", OrderHelper.CreateOrderMessage(order, "Unknown surcharge {0}".FormatWith(surcharge.SurchargeId)));

                return false;
            }

            return SetSurcharge(beleg, order, surcharge, typeMapping) != null;
        }

        private BelegZuschlag SetSurcharge(Beleg beleg, OrderRequest order, SurchargeBase surchargeBase, BaseSurchargeTypeMapping surchargeTypeMapping)
        {
            if (surchargeTypeMapping == null)
            {
                Logger.Warn("OrderProcessor", "SetSurcharge", OrderHelper.CreateOrderMessage(order, "No SurchargeTypeMapping given!"));

                return null;
            }

            // A null tax mapping is already logged as an error by GetTaxationMapping, so this
            // branch returns null without logging again.
            var taxMapping = GetTaxationMapping(order, surchargeBase.TaxRate);
            if (taxMapping == null)
            {
                return null;
            }

            // A mismatch only warns; the tax class from the tax-rate mapping is the one set on the
            // surcharge.
            if (taxMapping.Steuerklasse != surchargeTypeMapping.Steuerklasse)
            {
                Logger.Warn("OrderProcessor", "SetSurcharge", OrderHelper.CreateOrderMessage(order, $"Tax class of surcharge {taxMapping} and surcharge item {surchargeTypeMapping.Steuerklasse} differ"));
            }

            var zuschlag = CreateSurcharge(order, beleg, surchargeBase, taxMapping, surchargeTypeMapping);

            beleg.Zuschlaege.Add(zuschlag);

            return zuschlag;
        }

        private BelegZuschlag CreateSurcharge(OrderRequest order, Beleg beleg, SurchargeBase surchargeBase, TaxationMapping taxationMapping, BaseSurchargeTypeMapping surchargeTypeType)
        {
            var surcharge = new BelegZuschlag(beleg)
            {
                Handle = surchargeTypeType.ZuschlagID,
                Zuschlagsart = surchargeTypeType.Zuschlagsart,
                Kontocode = surchargeTypeType.Erloescode,
                Sachkonto = surchargeTypeType.Sachkonto,
                Steuerklasse = taxationMapping.Steuerklasse,
                SteuerPeriode = beleg.Steuerperiode
            };

            // Steuercode starts from OriginalSteuercode before Refresh. Refresh reports through
            // the ref flag whether a tax code was set. If it was not, the surcharge is still
            // completed and added.
            surcharge.Steuercode = surcharge.OriginalSteuercode;
            var isMSteuercodeSet = false;

            surcharge.Refresh(ref isMSteuercodeSet);

            if (!isMSteuercodeSet)
            {
                Logger.Warn("OrderProcessor", "SetSurcharge", OrderHelper.CreateOrderMessage(order, "Unable to refresh Zuschlag for " + surchargeTypeType.Zuschlagsart));
            }

            // The displayed amount follows the document's price mode, while the internal amount is
            // always net. For example, gross 11.90 and net 10.00 give a tax amount of 1.90 and a
            // displayed amount of 11.90 on a gross-price document, or 10.00 otherwise.
            surcharge.Zuschlagsbetrag = beleg.HatBruttopreise ? surchargeBase.GrossAmount : surchargeBase.NetAmount;
            surcharge.ZuschlagsbetragIntern = surchargeBase.NetAmount;
            surcharge.Steuerbetrag = surchargeBase.GrossAmount - surchargeBase.NetAmount;

            SetAdditionals(order, surcharge, surchargeBase);

            return surcharge;
        }

        /// <summary>
        /// The tax class is keyed by the surcharge's rate and the shipping address country. Null is
        /// returned after logging when no class matches.
        /// </summary>
        private TaxationMapping GetTaxationMapping(OrderRequest orderRequest, decimal taxRate)
        {
            var maxPosTaxCountry = orderRequest.ShippingAddress.CountryCode;

            var taxMapping = MappingProviderProxy.GetTaxClass(taxRate, maxPosTaxCountry);
            if (taxMapping != null)
            {
                return taxMapping;
            }

            Logger.Error("OrderProcessor", "SetSurcharge", OrderHelper.CreateOrderMessage(orderRequest, "Unknown tax class {0}".FormatWith(taxRate)));
            return null;
        }
    }
}
