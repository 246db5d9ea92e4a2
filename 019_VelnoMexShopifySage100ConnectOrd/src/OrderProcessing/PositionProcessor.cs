/*
 * Builds the article lines of a Sage document (Beleg) from the positions of an order. AddPositions
 * creates one BelegPosition per order position and resolves its article through SetArtikel, which
 * falls back to a configured gift-card article. It then copies title, quantity, price and discount
 * text onto the position and lets the order hooks decide whether it is added. The whole document
 * is recalculated at the end. The discount helpers only append a note to the position's Langtext;
 * they do not change the price.
 */
using System;
using System.Linq;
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
using logicbase.Common;
using Sagede.OfficeLine.Wawi.Tools;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing
{
    public class PositionProcessor : OrderProcessorBase
    {
        public PositionProcessor(IOfficeLine officeLineData)
            : base(officeLineData)
        {
        }

        public bool AddPositions(Beleg beleg, OrderRequest order)
        {
            foreach (var position in order.Positions)
            {
                var belegPosition = new BelegPosition(beleg);
                belegPosition.Initialize(Positionstyp.Artikel);

                // Unlike the user properties below, this one is written without a Contains check,
                // so the position must already carry this property.
                belegPosition.UserProperties["USER_ShopifyOrderPosId"].Value = position.PositionId;
                if (belegPosition.UserProperties.Contains("USER_ShopifyQuantity"))
                {
                    belegPosition.UserProperties["USER_ShopifyQuantity"].Value = position.Quantity;
                }

                if (!SetArtikel(belegPosition, order, position))
                {
                    // All is true when OrderHooks is empty or when no hook returns true from
                    // ItemNotFound, and then the whole call ends with false. All stops at the
                    // first hook that returns true, so later hooks are not asked. If a hook
                    // handles the item, processing continues with this unresolved position. On an
                    // abort, positions added in earlier iterations stay in beleg.Positionen.
                    if (Enumerable.All(OrderHooks, (x => !x.ItemNotFound(order, position, belegPosition))))
                    {
                        Logger.Error(
                            "OrderProcessor",
                            "AddPositions",
                            OrderHelper.CreateOrderMessage(order,
                                $"Cannot set article {(position.Sku ?? position.Title)}{(beleg.Errors.NumberOfErrors > 0 || beleg.Errors.NumberOfWarnings > 0 ? ":\r\n" + GetErrorsFormatted(beleg.Errors) : string.Empty)}"));

                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(position.Title))
                {
                    // A long title is split over two 50-character fields. For a 120-character
                    // title, Bezeichnung1 gets characters 0–49, Bezeichnung2 gets the text
                    // starting at index 50 cut by Left(50), and the last 20 characters are
                    // dropped. Titles of 50 characters or fewer leave Bezeichnung2 empty.
                    belegPosition.Bezeichnung1 = position.Title.Left(50);
                    belegPosition.Bezeichnung2 = position.Title.Length <= 50 ? string.Empty : position.Title.Substring(50, position.Title.Length - 50).Left(50);
                }

                belegPosition.Menge = (decimal)position.Quantity;
                belegPosition.RefreshBasismenge(true, 0);

                // Price is set before the discount note. SetPositionDiscount's return value is
                // ignored, so a missing note never stops the position.
                SetPositionPrice(order, position.UnitPrice, beleg, belegPosition);
                SetPositionDiscount(order, position, beleg, belegPosition);

                if (belegPosition.UserProperties.Contains("USER_Zahlungsreferenz"))
                {
                    belegPosition.UserProperties["USER_Zahlungsreferenz"].Value = position.PaymentData;
                }

                // The position is calculated after price and discount and before SetAdditionals
                // and the hooks, so those see calculated values.
                belegPosition.Calculate();

                SetAdditionals(order, belegPosition, position);

                // ToList forces every hook's BeforeAddPosition to run before All is evaluated, so
                // each hook sees the position even when an earlier one already vetoed it. The
                // position is added only when every hook sets the flag to true, or when there are
                // no hooks.
                if (OrderHooks.Select(x =>
                    {
                        bool addToBelegPositionen;
                        x.BeforeAddPosition(order, position, beleg, belegPosition, out addToBelegPositionen);

                        return addToBelegPositionen;
                    }).ToList().All(add => add))
                {
                    beleg.Positionen.Add(belegPosition);
                }
            }

            // The method's success after all positions is whatever the full document recalculation
            // returns.
            return beleg.Calculate(true);
        }

        /// <summary>
        /// The method returns early with true when there is no discount, no undiscounted price, or
        /// the unit price already equals the undiscounted price. Otherwise position.Discount is
        /// passed on as the percentage shown in the note.
        /// </summary>
        private bool SetPositionDiscount(OrderRequest order, OrderPosition position, Beleg beleg, BelegPosition belegPosition)
        {
            if (position.Discount == decimal.Zero || position.UndiscountedUnitPrice == decimal.Zero || position.UnitPrice == position.UndiscountedUnitPrice)
            {
                return true;
            }

            return SetPositionDiscountInternal(
                order,
                belegPosition,
                beleg.Waehrung,
                position.UndiscountedUnitPrice,
                position.Discount);
        }

        /// <summary>
        /// Derives the percentage from a line total. For example, an undiscounted unit price of 20,
        /// a quantity of 3 and a total of 48 give 1 − 48/60 = 0.2, which yields 20.00. The zero
        /// guards prevent a division by zero. A total equal to the full price gives 0 and adds no
        /// note. The currency comes from the order's currency code, not from the document.
        /// </summary>
        protected void SetPositionDiscount(OrderRequest order, decimal undiscountedUnitPrice, decimal totalAmount, int quantity, BelegPosition belegPosition)
        {
            if (undiscountedUnitPrice == decimal.Zero || quantity == 0)
            {
                return;
            }

            decimal discountPercentage = decimal.Round((decimal.One - (totalAmount / (undiscountedUnitPrice * quantity))) * 100, 2);

            var currency = Mandant.WaehrungsManager.GetWaehrung(order.CurrencyCode);

            if (discountPercentage == decimal.Zero)
            {
                return;
            }

            SetPositionDiscountInternal(order, belegPosition, currency, undiscountedUnitPrice, discountPercentage);
        }

        /// <summary>
        /// Returns false and leaves Langtext untouched when the shop setting for printing discount
        /// information is off or the translated note is blank.
        /// </summary>
        private static bool SetPositionDiscountInternal(OrderRequest order, BelegPosition belegPosition, Sagede.OfficeLine.Engine.Waehrung currency, decimal undiscountedUnitPrice, decimal discount)
        {
            string FormatPrice(decimal value, string currencySymbol, int decimals)
            {
                // The value is rounded to the currency's decimals, but "N" without a precision
                // shows the current culture's default number of decimal digits.
                return $"{decimal.Round(value, decimals):N} {currencySymbol}";
            }

            if (!SettingManager.Instance(order.ShopId).GetBool(Settings.POSITION_DISCOUNTS_PRINT_DISCOUNT_INFORMATION))
            {
                return false;
            }

            var discountNote = order.Translate("POSITION_DISCOUNT_NOTE", true);
            if (string.IsNullOrWhiteSpace(discountNote))
            {
                return false;
            }

            // A line break separates the note from existing long text, so repeated calls stack
            // notes on separate lines.
            if (!string.IsNullOrWhiteSpace(belegPosition.Langtext))
            {
                belegPosition.Langtext += Environment.NewLine;
            }

            var formattedPrice = FormatPrice(undiscountedUnitPrice, currency.Wkz, currency.Nachkommastellen);

            // Fills the translated template's price and discountpercentage values. The percentage
            // is rounded to two places before formatting.
            belegPosition.Langtext += discountNote.FormatWith(new { price = formattedPrice, discountpercentage = decimal.Round(discount, 2).ToString("N") });
            return true;
        }

        /// <summary>
        /// If the article number/variant lookup fails, or Sage rejects the article, the gift-card
        /// fallback decides the result. Group dimension text is added only on a direct match.
        /// </summary>
        protected bool SetArtikel(BelegPosition belegPosition, OrderRequest order, OrderPosition position)
        {
            if (!order.TryGetArtikelnummerAuspraegungId(
                    position,
                    out string artikelnummer,
                    out int auspraegungId)
                || !belegPosition.SetArtikel(artikelnummer, auspraegungId))
            {
                return TrySetSoldGiftCardArticle(belegPosition, order, position);
            }

            SetGroupDimensionText(belegPosition, order, artikelnummer, auspraegungId);
            return true;
        }

        /// <summary>
        /// This fallback applies only to positions flagged as gift cards. Each outcome is logged,
        /// and success is logged as a warning because the line is booked on a substitute article.
        /// </summary>
        private bool TrySetSoldGiftCardArticle(BelegPosition belegPosition, OrderRequest order, OrderPosition position)
        {
            if (!position.IsGiftCard)
            {
                return false;
            }

            var giftCardArticleNumber = SettingManager.Instance(order.ShopId).GetString(Settings.GIFT_CARD_ARTICLE_NUMBER);
            if (string.IsNullOrWhiteSpace(giftCardArticleNumber))
            {
                Logger.Warn(
                    "PositionProcessor",
                    "TrySetSoldGiftCardArticle",
                    OrderHelper.CreateOrderMessage(order, $"Position '{position.Sku ?? position.Title}' is a sold gift card, but no article number is configured for sold gift cards. Without it the position stays unresolved and the whole order fails."));

                return false;
            }

            // The configured gift-card article is set with variant id 0.
            if (!belegPosition.SetArtikel(giftCardArticleNumber, 0))
            {
                Logger.Error(
                    "PositionProcessor",
                    "TrySetSoldGiftCardArticle",
                    OrderHelper.CreateOrderMessage(order, $"The article '{giftCardArticleNumber}' configured for sold gift cards could not be set."));

                return false;
            }

            Logger.Warn(
                "PositionProcessor",
                "TrySetSoldGiftCardArticle",
                OrderHelper.CreateOrderMessage(order, $"Position '{position.Sku ?? position.Title}' is a sold gift card without an article of its own and was booked on the configured article '{giftCardArticleNumber}'."));

            return true;
        }

        private static void SetGroupDimensionText(
            BelegPosition belegPosition,
            OrderRequest order,
            string artikelnummer,
            int auspraegungId)
        {
            if (!order.TryGetGroupDimensionText(artikelnummer, auspraegungId, out var dimensionText))
            {
                return;
            }

            // The group text is placed above any dimension text the article already set, separated
            // by a line break.
            belegPosition.Dimensionstext = string.IsNullOrWhiteSpace(belegPosition.Dimensionstext)
                ? dimensionText
                : $"{dimensionText}{Environment.NewLine}{belegPosition.Dimensionstext}";
        }
    }
}
