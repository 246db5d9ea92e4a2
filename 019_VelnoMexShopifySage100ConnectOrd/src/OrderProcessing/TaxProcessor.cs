/*
 * Sets a document's taxation type (Besteuerung), EU country and EU VAT id from the shipping
 * address, the shop settings and the customer's VAT number, then refreshes its tax codes. SetTax
 * checks the cases in a fixed order and uses the first that applies: a country taxation mapping
 * for non-pickup orders, then the domestic country, then non-EU countries (pickup or regular, with
 * a special case for GB), and finally EU countries. Each branch writes the three fields and calls
 * RefreshSteuercode last, and each one returns true.
 */
using System;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Tools;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing
{
    public class TaxProcessor : OrderProcessorBase
    {
        public TaxProcessor(IOfficeLine officeLineData)
            : base(officeLineData)
        {
        }

        public bool SetTax(Beleg beleg, OrderRequest order, KontokorrentItem kto)
        {
            var shopId = order.ShopId;
            var shippingCountryCode = order.ShippingAddress.CountryCode;
            // The taxation country is derived from country and postal code, so it can differ from
            // shippingCountryCode. The raw shipping code is still used for the VAT-id prefix check
            // in SetTaxEU.
            var taxationCountryCode = TaxationCountryConverter.ConvertCountryCodeToTaxationCountryCode(order.ShippingAddress.CountryCode, order.ShippingAddress.PostalCode);
            var isPickup = order.IsPickup.HasValue && order.IsPickup.Value;
            var isTaxFreeOrder = order.IsTaxFreeOrder;

            var taxationEntry = MappingProviderProxy.GetCountryTaxation(shopId, taxationCountryCode);

            // The conditional binds after &&, so the account's EU VAT id is used only when the
            // order has no VAT number and the setting is on. Otherwise the order's VAT number is
            // used, which may be empty.
            var usedUStId = string.IsNullOrWhiteSpace(order.Customer.VatNo) && SettingManager.Instance(shopId).GetBool(Settings.USE_ORDER_ADDRESS_DATA_FOR_EU_FOREIGN_TAXATION) ? kto.EUUStID : order.Customer.VatNo;

            // Pickup orders ignore the country mapping and fall through to the domestic, non-EU
            // and EU checks.
            if (taxationEntry != null && !isPickup)
            {
                return SetTaxFromCountryTaxationMapping(beleg, taxationEntry.Besteuerungsart);
            }

            var domesticCountryCode = SettingManager.Instance(shopId).GetString(Settings.DOMESTIC_COUNTRY_CODE);

            if (taxationCountryCode.Equals(domesticCountryCode, StringComparison.InvariantCultureIgnoreCase))
            {
                return SetTaxDomestic(beleg);
            }

            var euLand = Mandant.GetEuLand(taxationCountryCode);

            // An empty EU-country result from the client means the country is treated as outside
            // the EU.
            if (string.IsNullOrWhiteSpace(euLand)) // not in EU
            {
                if (isPickup)
                {
                    return SetTaxForeignCountryPickupOrder(beleg);
                }

                return SetTaxForeignCountry(beleg, taxationCountryCode, isTaxFreeOrder, shopId);
            }

            return SetTaxEU(beleg, usedUStId, shippingCountryCode, euLand);
        }

        private bool SetTaxDomestic(Beleg beleg)
        {
            beleg.Besteuerung = 1;
            beleg.EULand = string.Empty;
            beleg.EUUmsatzsteuerId = string.Empty;
            beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);
            return true;
        }

        private bool SetTaxFromCountryTaxationMapping(Beleg beleg, short besteuerungsart)
        {
            beleg.Besteuerung = besteuerungsart;
            beleg.EULand = string.Empty;
            beleg.EUUmsatzsteuerId = string.Empty;
            beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);
            return true;
        }

        private bool SetTaxForeignCountry(Beleg beleg, string taxationCountryCode, bool isTaxFreeOrder, short shopId)
        {
            // Besonderheiten Brexit
            var brexitBesteuerungsart = taxationCountryCode.Equals("GB", StringComparison.OrdinalIgnoreCase)
                ? Mandant.GetBrexitBesteuerungsart(isTaxFreeOrder, shopId)
                : short.MinValue;

            // short.MinValue marks "no Brexit rule". Any value above it is used; otherwise,
            // including for all non-GB countries, Besteuerung becomes 0.
            beleg.Besteuerung = brexitBesteuerungsart > short.MinValue
                ? brexitBesteuerungsart
                : (short)0;

            beleg.EULand = string.Empty;
            beleg.EUUmsatzsteuerId = string.Empty;
            beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);
            return true;
        }

        private bool SetTaxForeignCountryPickupOrder(Beleg beleg)
        {
            // A pickup outside the EU gets the same Besteuerung value 1 as a domestic order.
            beleg.Besteuerung = 1;
            beleg.EULand = string.Empty;
            beleg.EUUmsatzsteuerId = string.Empty;
            beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);
            return true;
        }

        private bool SetTaxEU(Beleg beleg, string ustId, string shippingCountryCode, string euLand)
        {
            // Besteuerung starts at 3 with an empty VAT id. It becomes 2 only when a VAT id is
            // present and, after FixUstId, it begins with the prefix VatNoConverter gives for the
            // shipping country. A VAT id with another prefix is still stored, but Besteuerung
            // stays 3.
            beleg.Besteuerung = 3;
            beleg.EULand = euLand;
            beleg.EUUmsatzsteuerId = string.Empty;

            if (!string.IsNullOrWhiteSpace(ustId))
            {
                ustId = ustId.FixUstId();
                beleg.EUUmsatzsteuerId = ustId;

                var vatNoPrefix = VatNoConverter.ConvertCountryCodeToVatNoPrefix(shippingCountryCode);

                if (ustId.StartsWith(vatNoPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    beleg.Besteuerung = 2;
                }
            }

            // RefreshSteuercode runs after all fields are final, so the tax codes reflect the
            // chosen Besteuerung and EU country.
            beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);

            return true;
        }
    }
}
