using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;
using logicbase.Common;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing
{
    public class VoucherProcessor : OrderProcessorBase
    {
        public VoucherProcessor(IOfficeLine officeLineData)
            : base(officeLineData)
        {
        }

        public bool AddVouchers(Beleg beleg, OrderRequest order)
        {
            if(order.Vouchers == null || order.Vouchers.Count == 0)
                return true;

            if(OrderHooks.Any(x =>
               {
                   x.BeforeAddVouchers(order, beleg, MappingProviderProxy, out bool hookInterrupted);
                   return hookInterrupted;
               }))
                return false;

            bool result = SetVouchers(beleg, order, order.Vouchers.Where(v => !v.IsMediumOfPayment).ToArray())
                          && SetMediumOfPaymentVouchers(beleg, order, order.Vouchers.Where(v => v.IsMediumOfPayment).ToArray());

            if(OrderHooks.Any(x =>
               {
                   x.AfterAddVouchers(order, beleg, MappingProviderProxy, out bool hookInterrupted);
                   return hookInterrupted;
               }))
                return false;

            return result;
        }

        /// <summary>
        /// Adds Vouchers as MediumOfPayment to the Beleg. This action will take the "VoucherItemNo" setting as reference to a existing
        /// Article. This article item will be added as many as there are vouchers to the Beleg.
        /// </summary>
        /// <param name="beleg">the beleg object</param>
        /// <param name="orderRequest">the orderRequeest object</param>
        /// <param name="vouchers">vouchers to be added as position</param>
        /// <returns>true if success, else false</returns>
        protected bool SetMediumOfPaymentVouchers(Beleg beleg, OrderRequest orderRequest, ICollection<OrderVoucher> vouchers)
        {
            if(vouchers.Count == 0)
                return true;

            string voucherItemNo = SettingManager.Instance(orderRequest.ShopId).GetString(17);
            if(string.IsNullOrEmpty(voucherItemNo))
            {
                Logger.Error(
                    "OrderProcessor",
                    "SetVoucher",
                    "Can't set MediumOfPaymentVoucher, because the Setting is not set! Set the Setting 17 in the RC_Settings Table to an existing Article.");
                return false;
            }

            return SetVouchersArticlePositions(beleg, orderRequest, vouchers, voucherItemNo);
        }

        private bool SetVouchersArticlePositions(Beleg beleg, OrderRequest orderRequest, ICollection<OrderVoucher> vouchers, string voucherItemNo)
        {
            foreach(OrderVoucher voucher in vouchers)
            {
                BelegPosition position = new BelegPosition(beleg);
                position.Initialize(Positionstyp.Artikel);

                if(!position.SetArtikel(voucherItemNo))
                {
                    Logger.Error(
                        "OrderProcessor",
                        "SetVoucher",
                        OrderHelper.CreateOrderMessage(
                            orderRequest,
                            $"Cannot set voucher article {voucherItemNo}{(beleg.Errors.NumberOfErrors > 0 || beleg.Errors.NumberOfWarnings > 0 ? $":\r\n{GetErrorsFormatted(beleg.Errors)}" : string.Empty)}"));
                    return false;
                }

                position.Bezeichnung1 = $"{position.Bezeichnung1}{(position.Bezeichnung1.EndsWith(":") ? string.Empty : ":")} {voucher.Label}".Left(50);
                position.Bezeichnung2 = voucher.VoucherCode.Left(50);
                position.Menge = decimal.One;
                position.RefreshBasismenge();

                SetPositionPrice(orderRequest, voucher.Value * decimal.MinusOne, beleg, position);

                position.Calculate();

                beleg.Positionen.Add(position);
            }

            return true;
        }

        private bool SetVouchersDiscounts(Beleg beleg, OrderRequest order, ICollection<OrderVoucher> vouchers, out decimal remainingVoucherAmount)
        {
            remainingVoucherAmount = 0m;

            // calculate the beleg to see the total amount and check if the discount is more the order total
            if(!beleg.Calculate(false))
            {
                Logger.Error(
                    "OrderProcessor",
                    "SetVouchersDiscounts",
                    OrderHelper.CreateOrderMessage(order, "Could not calculate order."));
                return false;
            }

            decimal totalVoucher = vouchers.Sum(voucher => voucher.Value);
            decimal discountedTotal = totalVoucher;
            if(discountedTotal > beleg.Rabattbasis3)
            {
                // if the discount is more then the beleg total reduce the discount to the total amount, so there is not amount left
                discountedTotal = beleg.Rabattbasis3;
            }

            string reference = order.Translate("Gutscheine");
            if(!SetDiscount(beleg, order, true, discountedTotal, reference))
                return false;

            remainingVoucherAmount = totalVoucher - discountedTotal;
            return true;
        }

        /// <summary>
        /// Adds Vouchers as Discount or as Article Positions (if Setting 14 SC_InvoiceReductions is set) to the Beleg.
        /// </summary>
        /// <param name="beleg">the beleg object</param>
        /// <param name="order">the orderRequeest object</param>
        /// <param name="vouchers">vouchers to be added as discount</param>
        /// <returns>true if success, else false</returns>
        protected bool SetVouchers(Beleg beleg, OrderRequest order, ICollection<OrderVoucher> vouchers)
        {
            if(vouchers.Count == 0)
                return true;

            string voucherItemNo = SettingManager.Instance(order.ShopId).GetString(14);
            if(!string.IsNullOrWhiteSpace(voucherItemNo))
            {
                return SetVouchersArticlePositions(beleg, order, vouchers, voucherItemNo);
            }

            if(!SetVouchersDiscounts(beleg, order, vouchers, out var remainingVoucherAmount))
                return false;

            if(!OrderVoucherHelper.SetVoucherDiscountAsSurcharge(beleg, order, MappingProviderProxy, remainingVoucherAmount))
                return false;

            return true;
        }
    }
}
