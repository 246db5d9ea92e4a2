/*
 * Gives the document processors their shared helpers on top of ServiceBase. The constructor builds
 * the order hooks once from a default set merged with the hooks that extensions export. The
 * remaining methods each work on their own: one copies additional fields through the mapping
 * proxy, one joins the document engine's errors into one text, one places a discount into a free
 * discount slot of a Beleg, and one sets a position's unit price.
 */
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.OrderServiceExtension;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices
{
    /// <summary>What the document processors share: the order hooks, additional fields, discounts and prices.</summary>
    public abstract class OrderProcessorBase : ServiceBase
    {
        protected OrderProcessorBase(IOfficeLine officeLine)
            : base(officeLine)
        {
            // The array holds only the default hooks; CombineOrderHooks merges them with whatever
            // ExtensionComposer exports, which may be nothing.
            OrderHooks = new IOrderHooks[] { new DefaultOrderHooks() }
                .CombineOrderHooks(ExtensionComposer.Instance.GetExportedValues<IOrderHooks>());
        }

        /// <summary>The default hook first, then the hooks that extensions export.</summary>
        public IEnumerable<IOrderHooks> OrderHooks { get; }

        public bool SetAdditionals(OrderRequest order, object destination, Extensible source)
        {
            // Hands the call to OrderHelper together with this processor's mapping proxy and
            // returns OrderHelper's result unchanged.
            return OrderHelper.SetAdditionals(order, destination, source, MappingProviderProxy);
        }

        public string GetErrorsFormatted(BelegErrors errors)
        {
            // Blank and whitespace-only messages are dropped and the rest are joined with CRLF, so
            // "A", "", "B" gives "A\r\nB" and an error list with no text gives an empty string.
            return string.Join("\r\n", errors.Where(error => !string.IsNullOrWhiteSpace(error)));
        }

        /// <summary>
        /// Puts the discount into the first of the document's three discount slots that is still
        /// free; <paramref name="isAmount"/> false reads the value as a percentage of that slot's basis.
        /// </summary>
        public bool SetDiscount(Beleg beleg, OrderRequest order, bool isAmount, decimal value, string label)
        {
            // With isAmount true the value is used as it is; otherwise it is a percentage, so a
            // slot basis of 200 and a value of 10 give an amount of 20.
            decimal Amount(decimal basis) => isAmount ? value : basis * value / 100m;

            // A slot counts as free while its amount is exactly 0, and the slots are tried in the
            // order 1, 2, 3. A discount that works out to 0 therefore leaves its slot looking free
            // for the next call.
            if (beleg.Rabattbetrag1 == 0m)
            {
                beleg.Rabattbetrag1 = Amount(beleg.Rabattbasis1);
                beleg.Rabatttext1 = label;
            }
            else if (beleg.Rabattbetrag2 == 0m)
            {
                beleg.Rabattbetrag2 = Amount(beleg.Rabattbasis2);
                beleg.Rabatttext2 = label;
            }
            else if (beleg.Rabattbetrag3 == 0m)
            {
                beleg.Rabattbetrag3 = Amount(beleg.Rabattbasis3);
                beleg.Rabatttext3 = label;
            }
            else
            {
                // All three slots already hold an amount, so the discount is logged and the method
                // returns false without touching the document.
                Logger.Error(GetType().Name, nameof(SetDiscount), OrderHelper.CreateOrderMessage(order, $"No discount slot left for '{label}'"));
                return false;
            }

            return true;
        }

        public void SetPositionPrice(OrderRequest order, decimal unitPrice, Beleg beleg, BelegPosition belegPosition)
        {
            // The unit price is copied onto the position exactly as passed, with no conversion or
            // rounding.
            belegPosition.Einzelpreis = unitPrice;
        }
    }
}
