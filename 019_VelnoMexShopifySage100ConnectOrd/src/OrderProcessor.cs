/*
 * Turns a shop order request into a saved sales document (Beleg) and returns an OrderResult that
 * carries either the document's handle, number and account or a failure message. ProcessOrder runs
 * a fixed sequence under a named semaphore: a duplicate check through OrderExists, customer and
 * contact resolution, header setup through SetBasics, additional values, tax, addresses, then
 * positions, discounts, surcharges, shipping and vouchers, followed by calculation, validation,
 * saving and optional payment-data processing. Each step reports failure by returning false, and
 * ProcessOrder stops at the first false, logging and copying a fixed message into the result.
 * Registered OrderHooks can stop the flow before the document is built and again before it is
 * saved, and are called once more after saving. The helper processors held in properties all
 * receive the same IOfficeLine instance as the base class.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.OrderServiceExtension;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing;

using logicbase.Common;
using Sagede.Core.MultiUser;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
    /// <summary>
    /// The only state declared here is the five helper processors, set once in the constructor;
    /// each ProcessOrder call builds its own Beleg and OrderResult.
    /// </summary>
    public class OrderProcessor : OrderProcessorBase, IOrderProcessor
    {
        /// <summary>
        /// Fallback order type, used when no hook, no extension entry and no mapping table row
        /// yields a non-blank type.
        /// </summary>
        private const string DefaultOrderType = "VVA";
        /// <summary>
        /// Key looked up in order.Extensions and order.CustomExtensions; nameof makes its value the
        /// text "OrderType".
        /// </summary>
        private const string OrderType = nameof(OrderType);

        #region Properties

        /// <summary>
        /// Adds surcharge lines and shipping-cost lines in ProcessOrder, after discounts and before
        /// vouchers.
        /// </summary>
        protected SurchargeProcessor SurchargeProcessor { get; }

        /// <summary>
        /// Adds the order's item positions, after tax data and both addresses are on the Beleg.
        /// </summary>
        protected PositionProcessor PositionProcessor { get; }

        /// <summary>
        /// Finds or creates the KontokorrentItem the document is booked to, for either the order
        /// customer or its parent customer.
        /// </summary>
        protected CustomerProcessor CustomerProcessor { get; }

        /// <summary>
        /// Adds voucher lines as the last content step before the fibu handles are clamped and the
        /// document is calculated.
        /// </summary>
        protected VoucherProcessor VoucherProcessor { get; }
        /// <summary>
        /// Sets tax data on the Beleg after the additional values and before the addresses.
        /// </summary>
        protected TaxProcessor TaxProcessor { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Every helper processor receives the same officeLineData instance that is passed to the
        /// base constructor.
        /// </summary>
        public OrderProcessor(IOfficeLine officeLineData)
            : base(officeLineData)
        {
            SurchargeProcessor = new SurchargeProcessor(officeLineData);
            PositionProcessor = new PositionProcessor(officeLineData);
            CustomerProcessor = new CustomerProcessor(officeLineData);
            VoucherProcessor = new VoucherProcessor(officeLineData);
            TaxProcessor = new TaxProcessor(officeLineData);
        }

        #endregion

        #region IOrderProcessor

        public OrderResult ProcessOrder(OrderRequest order)
        {
            Beleg beleg;

            // The name combines Mandant id, shop id and reference number, e.g. Mandant 1, shop 3,
            // reference 1001 gives "beleg_1_3_1001", so concurrent requests for the same order in
            // the same Mandant contend for one semaphore while different orders use different
            // names.
            var lockName = $"beleg_{Mandant.Id}_{order.ShopId}_{order.ReferenceNumber}";

            // Starts as a failure with status BillMode; every early return hands back this object,
            // and only OrderExists or the end of the main path set Success to true.
            var result = new OrderResult { Success = false, OrderId = order.OrderId, OrderStatus = OrderStatus.BillMode };
            try
            {
                // Define semaphore early to make sure no other thread interferes.
                using (var semaphore = Mandant.MultiUserServiceMain.AquireSemaphore(lockName, SemaphoreLockMode.WaitForNoLock))
                {
                    // When the semaphore cannot be acquired, nothing is read or written for the
                    // order; the lock description is added to the message to help identify the
                    // conflicting lock.
                    if (semaphore.Failed)
                    {
                        var msg = "Creating semaphore for " + lockName + " failed | LockDescription: " + semaphore.LockDescription;
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), msg);
                        result.Message = msg;
                        return result;
                    }

                    // OrderExists returns true both when a document was found (result filled as a
                    // success) and when the check itself failed (result left as a failure), so in
                    // either case no second document is created.
                    if (OrderExists(order, ref result))
                    {
                        return result;
                    }

                    KontokorrentItem kto = null;

                    AnsprechpartnerItem contact = null;
                    // With a parent customer, the parent becomes the account holder and the
                    // order's own customer is attached below as a contact on that account;
                    // otherwise the order customer is the account itself.
                    if (order.ParentCustomer == null)
                    {
                        kto = CustomerProcessor.GetOrCreateCustomer(order.Customer);
                    }
                    if (order.ParentCustomer != null)
                    {
                        kto = CustomerProcessor.GetOrCreateCustomer(order.ParentCustomer);
                    }
                    if (kto == null)
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not create/find customer"));
                        result.Message = "Could not create/find customer";
                        return result;
                    }

                    if (order.ParentCustomer != null)
                    {
                        // The contact is looked up or created under the address of the resolved
                        // account, so this has to follow the customer step.
                        var address = AddressLibrary.GetAddress(kto.AdresseValue);
                        contact = Mandant.GetOrCreateAnsprechpartner(address, order.Customer);
                        if (contact == null)
                        {
                            Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not create/find Ansprechpartner"));
                            result.Message = "Could not create/find Ansprechpartner";
                            return result;
                        }
                    }

                    beleg = new Beleg(Mandant, Erfassungsart.VKBeleg);

                    // Any stops at the first hook that sets stop, so later hooks are not called
                    // for this phase; the result is returned unchanged, with Success false and no
                    // message.
                    if (OrderHooks.Any(x =>
                        {
                            x.CreateOrder(order, beleg, out var stop);
                            return stop;
                        }))
                    {
                        return result; // Stop behaviour, do not use FailedResponse!
                    }

                    // SetBasics initializes the document and sets account, currency, payment
                    // condition and language; every step below writes onto that initialized
                    // document.
                    if (!SetBasics(beleg, order, kto))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not set basic data"));
                        result.Message = "Could not set basic data";
                        return result;
                    }

                    // Read standard texts after language was set.
                    beleg.ReadStandardTexte(true);

                    // Both the delivery and the billing contact handle point to the contact
                    // created for the order customer under the parent account.
                    if (contact != null)
                    {
                        beleg.A1AnsprechpartnerHandle = contact.Nummer;
                        beleg.RechnungAnsprechpartnerHandle = contact.Nummer;
                    }

                    // SetAdditionals runs twice, first with the order and then with its shipping
                    // address, each as a separate failure point with its own message.
                    if (!SetAdditionals(order, beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not transfer additional values"));
                        result.Message = "Could not transfer additional values";
                        return result;
                    }

                    if (!SetAdditionals(order, beleg, order.ShippingAddress))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not transfer additional shippingaddress values"));
                        result.Message = "Could not transfer additional shippingaddress values";
                        return result;
                    }

                    if (!TaxProcessor.SetTax(beleg, order, kto))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not set tax data"));
                        result.Message = "Could not set tax data";
                        return result;
                    }

                    // The || short-circuits, so a failed billing address skips the shipping
                    // address; both failures share one message.
                    if (!SetBillingAddress(beleg, order.BillingAddress) ||
                        !SetShippingAddress(beleg, order.ShippingAddress))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not set addresses"));
                        result.Message = "Could not set addresses";
                        return result;
                    }

                    // Content follows in a fixed order: positions, discounts, surcharges,
                    // shipping, vouchers; AddDiscounts counts the header discount amounts that are
                    // still zero at this point.
                    if (!PositionProcessor.AddPositions(beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not add positions"));
                        result.Message = "Could not add positions";
                        return result;
                    }

                    if (!AddDiscounts(beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not add discounts"));
                        result.Message = "Could not add discounts";
                        return result;
                    }

                    if (!SurchargeProcessor.AddSurcharges(beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not add surcharges"));
                        result.Message = "Could not add surcharges";
                        return result;
                    }

                    if (!SurchargeProcessor.AddShipping(beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not add shipping costs"));
                        result.Message = "Could not add shipping costs";
                        return result;
                    }

                    if (!VoucherProcessor.AddVouchers(beleg, order))
                    {
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Could not add vouchers"));
                        result.Message = "Could not add vouchers";
                        return result;
                    }

                    // Only negative handles are reset; zero or positive values set by earlier
                    // steps are kept.
                    if (beleg.FibuHandle < 0)
                    {
                        beleg.FibuHandle = 0; // Privatkunden handle muss auf 0 gesetzt werden
                    }

                    if (beleg.VKFibuHandleWareneinsatz < 0)
                    {
                        beleg.VKFibuHandleWareneinsatz = 0; // Privatkunden handle muss auf 0 gesetzt werden
                    }

                    // Renumber and Calculate run before Validate so that validation sees
                    // renumbered positions and recalculated totals.
                    beleg.Renumber();
                    beleg.Calculate(false);

                    if (!beleg.Validate())
                    {
                        // The engine collects its messages in beleg.Errors; GetErrorsFormatted
                        // turns them into the one text that is both logged and returned.
                        var errors = GetErrorsFormatted(beleg.Errors);
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Validate:" + "\r\n" + errors));
                        result.Message = "Validate:" + "\r\n" + errors;
                        return result;
                    }

                    // Second hook point: the document is complete and valid but Save has not been
                    // called yet, so a stop here ends the order without saving it.
                    if (OrderHooks.Any(x =>
                        {
                            x.BeforeSave(order, beleg, out var stop);
                            return stop;
                        }))
                    {
                        return result; // Stop behaviour, do not use FailedResponse!
                    }

                    if (!beleg.Save(false))
                    {
                        var errors = GetErrorsFormatted(beleg.Errors);
                        Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Save:" + "\r\n" + errors));
                        result.Message = "Save:" + "\r\n" + errors;
                        return result;
                    }

                    // Once the save succeeded, warnings do not fail the order; they are only
                    // logged at debug level.
                    if (beleg.Errors.NumberOfWarnings > 0)
                    {
                        var errors = GetErrorsFormatted(beleg.Errors);
                        Logger.Debug(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Debug:" + "\r\n" + errors));
                    }

                    // Runs after the first save, so the document already has a handle; on failure
                    // only a warning message is set and the flow still reaches the success block
                    // with that message attached.
                    if (!ProcessPaymentData(beleg, order, out var saveBeleg))
                    {
                        Logger.Warn(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Cannot process additional payment data"));

                        // Return a warning to not retry the whole process if it failed for some reason once.
                        result.Message = "Warning: Could not process additional payment data";
                    }
                    else if (saveBeleg)
                    {
                        // New semaphore is not necessary, we are inside the same thread.
                        if (!beleg.Save(false))
                        {
                            // A failed second save records its errors in the message, but the
                            // method still continues to the AfterSave hooks and the success block,
                            // since the document exists from the first save.
                            var errors = GetErrorsFormatted(beleg.Errors);
                            Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, "Save:" + "\r\n" + errors));
                            result.Message = "Save:" + "\r\n" + errors;
                        }
                    }

                    // AfterSave has no stop flag; every hook is called, also after a payment
                    // warning or a failed second save.
                    foreach (var plugin in OrderHooks)
                    {
                        plugin.AfterSave(order, beleg);
                    }

                    // The handle is formatted with the invariant culture so the internal number
                    // text does not depend on the server culture.
                    result.ErpInternalOrderNumber = beleg.Handle.ToString(CultureInfo.InvariantCulture);
                    result.ErpDisplayOrderNumber = beleg.BelegnummerFormatiert;
                    result.ErpAccountNumber = beleg.A0Konto;
                    result.Success = true;
                    result.OrderStatus = OrderStatus.SuccessfullyTransmitted;
                    return result;
                }
            }
            catch (Exception e)
            {
                // Exceptions from any step, hook or helper end here with the failed result;
                // leaving the using block disposes the semaphore before this handler runs.
                Logger.Error(nameof(OrderProcessor), nameof(ProcessOrder), OrderHelper.CreateOrderMessage(order, $"Uncaught exception: {e}"), e);
                // The returned message includes the exception type, its message and the full stack
                // trace.
                result.Message = "Internal server error: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
                return result;
            }
        }

        /// <summary>
        /// Tells whether a document for this shop, order id and resolved order type already exists.
        /// ref lets it fill the caller's result in place; a true return means the caller must stop,
        /// and result.Success then tells a found document apart from a failed check.
        /// </summary>
        protected bool OrderExists(OrderRequest order, ref OrderResult result)
        {
            // Uses the same GetOrderType resolution as SetBasics, so the type searched here
            // matches the type stored on a new document as long as hooks and mappings answer the
            // same both times.
            var orderType = GetOrderType(order);

            int belId;
            try
            {
                var device = Mandant.MainDevice;
                // Single quotes are doubled because both values go inside quoted SQL literals,
                // e.g. order id A'1 becomes 'A''1'; ShopId is numeric and inserted unquoted.
                var orderId = order.OrderId?.Replace("'", "''");
                var escapedOrderType = orderType?.Replace("'", "''");
                // The WHERE clause matches the two user columns SetBasics writes plus the order
                // type; READUNCOMMITTED also sees uncommitted rows, and the code treats the
                // returned -1, the last argument, as no match.
                belId = device.Lookup.GetInt32("BelID", $"KHKVKBelege WITH (READUNCOMMITTED)",
                           $"[USER_ShopifyShopId] = {order.ShopId} AND [USER_ShopifyOrderId] = '{orderId}' AND [Belegkennzeichen] = '{escapedOrderType}'", -1);
            }
            catch (Exception e)
            {
                // On a lookup error the method assumes the document exists, so the caller stops
                // rather than risk a duplicate.
                Logger.Error(nameof(OrderProcessor), nameof(OrderExists), $"[{order.ShopId}/{order.OrderId}] Could not check if Beleg exists. Returning true (assuming that it does exist to prevent duplicate entries)", e);
                result.Success = false;
                return true;
            }

            if (belId == -1)
            {
                return false;
            }

            // A match is loaded to copy its handle, formatted number and account into the result,
            // so a repeated request gets the same answer as the first successful one.
            var beleg = new Beleg(Mandant, Erfassungsart.VKBeleg);
            if (!beleg.Load(belId))
            {
                Logger.Error(nameof(OrderProcessor), nameof(OrderExists), $"[{order.ShopId}/{order.OrderId}] Loading for belId {belId} failed. Returning true (assuming that it does exist to prevent duplicate entries)");
                result.Success = false;
                return true;
            }

            result.ErpInternalOrderNumber = beleg.Handle.ToString(CultureInfo.InvariantCulture);
            result.ErpDisplayOrderNumber = beleg.BelegnummerFormatiert;
            result.ErpAccountNumber = beleg.A0Konto;
            result.Success = true;
            result.OrderStatus = OrderStatus.SuccessfullyTransmitted;
            return true;
        }

        /// <summary>
        /// Fills the header of a fresh Beleg: Initialize with order type, date and fiscal year,
        /// then account, currency, payment condition, customer group, memo, gross-price flag,
        /// language, references, user fields and dispatch type. Returns false when the payment
        /// condition, the language or the dispatch type cannot be resolved.
        /// </summary>
        protected bool SetBasics(Beleg beleg, OrderRequest order, KontokorrentItem kto)
        {
            var orderType = GetOrderType(order);
            // Only the date part of OrderDate is used; the fiscal year is the year of the period
            // that contains that date, converted to short.
            beleg.Initialize(orderType, order.OrderDate.Date, Convert.ToInt16(Mandant.PeriodenManager.Perioden.Date2Periode(order.OrderDate.Date).Jahr));
            beleg.Bearbeiter = Mandant.Benutzer.Name;
            beleg.SetKonto(kto.Kto, false);

            beleg.Wkz = order.CurrencyCode;
            // For a foreign currency the Abrechnungskurs rate for the document's period is fetched
            // and cast to decimal; home-currency documents keep their existing rate.
            if (!beleg.Waehrung.IsEigenwaehrung(beleg.Periode))
            {
                beleg.Fremdwaehrungskurs =
                    (decimal)beleg.Waehrung.GetRate(Mandant.Id, beleg.Periode, WaehrungskursTyp.Abrechnungskurs);
            }

            if (!SetPaymentCondition(beleg, order, kto))
            {
                Logger.Error(nameof(OrderProcessor), nameof(SetBasics), OrderHelper.CreateOrderMessage(order, "Could not set payment condition"));
                return false;
            }

            // Mapping for customer groups defined in Sage.
            var customerGroupName = MappingProviderProxy.GetCustomerGroup(order.ShopId, order.Customer.CustomerGroupId);
            // Without a mapping for the shop and customer group, the shop's DefaultCustomerGroup
            // setting is used instead.
            beleg.Kontogruppe = customerGroupName != null ? customerGroupName.CustomerGroup : SettingManager.Instance(order.ShopId).GetString(Setting.DefaultCustomerGroup);

            if (!string.IsNullOrEmpty(order.Comment))
            {
                // The shop comment is placed above any memo text already on the document,
                // separated by a line break.
                beleg.Memo = order.Comment + "\r\n" + beleg.Memo;
            }

            // Gross prices apply if either the shop setting or the order itself asks for them.
            beleg.HatBruttopreise = (SettingManager.Instance(order.ShopId).GetBool(Setting.GrossBilling)) || order.IsGrossPrice;

            if (!SetLanguage(beleg, order))
            {
                Logger.Error(nameof(OrderProcessor), nameof(SetBasics), OrderHelper.CreateOrderMessage(order, "Could not set language"));
                return false;
            }

            SetShopifyReferences(beleg, order);

            // Reflection takes whichever of the two property names the Beleg type exposes,
            // BelegHerkunft first; if neither exists, the origin is not set.
            var field = beleg.GetType().GetProperty("BelegHerkunft") ?? beleg.GetType().GetProperty("VKBelegHerkunft");
            field?.SetValue(beleg, Belegherkunft.WEButNotRelevantForTax);

            SetPaymentReference(beleg, order);

            // These two user columns are what OrderExists queries, so they must be written for a
            // later duplicate check to find this document.
            beleg.UserProperties["USER_ShopifyShopId"].Value = order.ShopId;
            beleg.UserProperties["USER_ShopifyOrderId"].Value = order.OrderId;
            // Only with ReplaceOrderNumber enabled are the shop reference number and customer
            // email written to the VKWS fields.
            if (SettingManager.Instance(order.ShopId).GetBool(Setting.ReplaceOrderNumber))
            {
                beleg.VKWSBestellnummer = order.ReferenceNumber;
                beleg.VKWSEmail = order.Customer.Email;
            }

            // Every document created here gets the fixed values 0 and 31 in these two user fields.
            beleg.UserProperties["USER_Bezahlt"].Value = 0;
            beleg.UserProperties["USER_ModulId"].Value = 31;

            var dispatchType = MappingProviderProxy.GetDispatchType(order.DispatchTypeLabel);
            // An unknown dispatch label is tolerated only for gift-card-only orders; for any other
            // order SetBasics fails.
            if (dispatchType == null)
            {
                // Allow gift-card-only orders to keep the account's dispatch type. Mirrors the
                // "skip the tax calculation" rule - a non-posting gift card order should not need
                // shipping data, only a regular order with an unknown dispatch type is an error.
                if (GiftCardOrderRule.IsGiftCardOnlyOrder(order))
                {
                    Logger.Warn(nameof(OrderProcessor), nameof(SetBasics), OrderHelper.CreateOrderMessage(order, $"No dispatch type for \"{order.DispatchTypeLabel}\" - order consists of gift cards only, so the document keeps the dispatch type of its account."));
                }
                else
                {
                    Logger.Error(nameof(OrderProcessor), nameof(SetBasics), OrderHelper.CreateOrderMessage(order, $"Unknown dispatch type \"{order.DispatchTypeLabel}\""));
                    return false;
                }
            }
            else
            {
                beleg.Versand = dispatchType.Versand;
                beleg.Lieferbedingung = dispatchType.Lieferbedingung;
            }

            return true;
        }

        /// <summary>
        /// Gets the order type by its parameters.
        /// Order of hierarchy:
        /// 1. OrderType if set.
        /// 2. Check by ShopId + CustomerGroupId + LocaleName in mapping table.
        /// 3. Default order type.
        /// </summary>
        protected string GetOrderType(OrderRequest order)
        {
            // Hooks are asked first and the first non-blank answer wins; Select is lazy, so hooks
            // after that one are not asked.
            var orderType = OrderHooks.Select(h => h.GetOrderType(order)).FirstOrDefault(type => !string.IsNullOrWhiteSpace(type));
            if (!string.IsNullOrWhiteSpace(orderType))
            {
                return orderType;
            }

            // Extensions takes precedence over CustomExtensions. A key present with a non-string
            // value yields null and goes straight to DefaultOrderType without consulting the
            // mapping table; e.g. Extensions["OrderType"] = 5 gives "VVA".
            if (order.Extensions.TryGetValue(OrderType, out var orderTypeObj))
            {
                orderType = orderTypeObj as string;
            }
            else if (order.CustomExtensions.TryGetValue(OrderType, out var customOrderTypeObj))
            {
                orderType = customOrderTypeObj as string;
            }
            else
            {
                // The mapping by shop, customer group and locale is consulted only when neither
                // extension dictionary has the key.
                orderType = GetOrderType(order.ShopId, order.Customer.CustomerGroupId, order.Locale);
            }

            if (string.IsNullOrWhiteSpace(orderType))
            {
                orderType = DefaultOrderType;
            }

            return orderType;
        }

        protected string GetOrderType(short shopId, int customerGroupId, string locale)
        {
            // A missing mapping or a null Belegart falls back to DefaultOrderType, so this
            // overload does not return null.
            var mapping = MappingProviderProxy.GetOrderTypeMapping(shopId, customerGroupId, locale);
            return mapping?.Belegart ?? DefaultOrderType;
        }

        protected string GetLanguage(OrderRequest order)
        {
            // When the locale has no language for the shop, a warning is logged and "D" is
            // returned, so this method does not return null.
            var language = GetLanguage(order.Locale, order.ShopId);
            if (language != null)
            {
                return language;
            }

            Logger.Warn(nameof(OrderProcessor), nameof(GetLanguage), OrderHelper.CreateOrderMessage(order, $"Could not find Language with Locale: '{order.Locale}', falling back to 'D'."));
            return "D";
        }

        protected bool SetLanguage(Beleg beleg, OrderRequest order)
        {
            var language = GetLanguage(order);
            if (language == null)
            {
                return false;
            }

            beleg.Sprache = language;
            return true;
        }

        protected bool SetPaymentCondition(Beleg beleg, OrderRequest order, KontokorrentItem kto)
        {
            // Get/create PaymentCondition by paymentCondition, paymentMethod, paymentTerm
            var paymentCondition = MappingProviderProxy.GetPaymentCondition(order.ShopId, order.PaymentCondition, order.PaymentMethod, order.PaymentTermId, kto.Zahlungskond);
            if (paymentCondition != null)
            {
                // A found mapping still fails the step if SetZkd rejects its payment condition.
                return beleg.SetZkd(paymentCondition.Zahlungskond);
            }

            // Missing method or term are printed as "NULL", so the incomplete mapping can be
            // identified from the log entry.
            Logger.Error(GetType().Name, nameof(SetPaymentCondition),
                OrderHelper.CreateOrderMessage(order, $"Mapping for payment condition {order.PaymentCondition}, payment method {order.PaymentMethod ?? "NULL"} and payment term {order.PaymentTermId?.ToString() ?? "NULL"} incomplete"));
            return false;
        }

        protected void SetShopifyReferences(Beleg beleg, OrderRequest order)
        {
            // Values are capped at their field lengths: 50 characters for the order id and both
            // matchcodes, 80 for the Referenzzeichen.
            beleg.Referenznummer = order.OrderId.Left(50);
            beleg.Matchcode = order.OrderNumber.Left(50);
            beleg.HauptvorgangsMatchcode = order.OrderNumber.Left(50);
            beleg.Referenzzeichen = order.OrderNumber.Left(80);
        }

        /// <summary>
        /// USER_Zahlungsreferenz is always written: the transaction id only when
        /// UsePaymentTransactionId is on and the id is non-empty, otherwise the order's reference
        /// number.
        /// </summary>
        protected void SetPaymentReference(Beleg beleg, OrderRequest order)
        {
            // Prefer PaymentTransactionId if present.
            if (SettingManager.Instance(order.ShopId).GetBool(Setting.UsePaymentTransactionId) && !string.IsNullOrEmpty(order.PaymentTransactionId))
            {
                beleg.UserProperties["USER_Zahlungsreferenz"].Value = order.PaymentTransactionId;
            }
            else
            {
                beleg.UserProperties["USER_Zahlungsreferenz"].Value = order.ReferenceNumber;
            }
        }

        /// <summary>
        /// Maps the billing address onto the A0 fields and copies the final Zusatz to A2Zusatz; it
        /// always returns true.
        /// </summary>
        protected bool SetBillingAddress(Beleg beleg, OrderAddress address)
        {
            beleg.A0Anrede = address.Title;
            // Street and house number are joined with a space and trimmed, so a missing house
            // number leaves no trailing space, then capped at 50 characters.
            beleg.A0Strasse = (address.Street + " " + address.HouseNumber).Trim().Left(50);
            beleg.A0Land = address.CountryCode;
            beleg.A0Postleitzahl = address.PostalCode;
            beleg.A0Ort = address.City.Trim().Left(40);
            beleg.A0Name1 = (address.FirstName + " " + address.LastName).Trim().Left(50);
            // Without a company, Name1 is the person and Name2 the addition; the Zusatz is empty
            // for country code DE and otherwise the state name or state code, depending on
            // UseStateName.
            if (string.IsNullOrWhiteSpace(address.Company))
            {
                // Having no company - we set firstname + lastname to name1.
                beleg.A0Name2 = address.Addition;
                if (SettingManager.Instance(address.ShopId).GetBool(Setting.UseStateName))
                {
                    beleg.A0Zusatz = (address.CountryCode == "DE" ? string.Empty : address.StateName);
                }
                else
                {
                    beleg.A0Zusatz = (address.CountryCode == "DE" ? string.Empty : address.StateCode);
                }
            }
            else
            {
                // Having a company name - we only set the company name and the addtion.
                beleg.A0Name2 = beleg.A0Name1;
                // With a company, the person moves to Name2 and the company takes Name1; the
                // Zusatz combines the addition with the state outside DE, e.g. addition "Building
                // B", country US, state code "NY" gives "Building B NY".
                beleg.A0Name1 = address.Company;
                if (SettingManager.Instance(address.ShopId).GetBool(Setting.UseStateName))
                {
                    beleg.A0Zusatz = (address.Addition + (address.CountryCode == "DE" ? string.Empty : " " + address.StateName)).Trim().Left(64);
                }
                else
                {
                    beleg.A0Zusatz = (address.Addition + (address.CountryCode == "DE" ? string.Empty : " " + address.StateCode)).Trim().Left(64);
                }
            }

            // Handle special Packstation address.
            if (!string.IsNullOrWhiteSpace(address.PackstationNumber) || !string.IsNullOrWhiteSpace(address.PostNumber))
            {
                // For a Packstation or post-number address the street becomes "Packstation " plus
                // the number, the current Name2 moves to the front of the Zusatz and Name2 becomes
                // the post number; e.g. Name2 "F L", Zusatz "NY", Packstation "123", post number
                // "456" gives street "Packstation 123", Zusatz "F L NY", Name2 "456".
                beleg.A0Strasse = $"Packstation {address.PackstationNumber}";
                if (!string.IsNullOrWhiteSpace(beleg.A0Name2))
                {
                    beleg.A0Zusatz = (beleg.A0Name2 + (!string.IsNullOrWhiteSpace(beleg.A0Zusatz) ? " " + beleg.A0Zusatz : string.Empty)).Trim().Left(64);
                }

                beleg.A0Name2 = address.PostNumber;
            }

            // A2Zusatz mirrors the billing Zusatz after the Packstation handling, so it reflects
            // the final value.
            beleg.A2Zusatz = beleg.A0Zusatz;
            return true;
        }

        /// <summary>
        /// Same mapping as the billing address but onto the A1 fields, with the street capped at 64
        /// characters instead of 50, always the state code and nothing copied to A2; it always
        /// returns true.
        /// </summary>
        protected bool SetShippingAddress(Beleg beleg, OrderAddress address)
        {
            beleg.A1Anrede = address.Title;
            beleg.A1Strasse = (address.Street + " " + address.HouseNumber).Trim().Left(64);
            beleg.A1Land = address.CountryCode;
            beleg.A1Postleitzahl = address.PostalCode;
            beleg.A1Ort = address.City.Trim().Left(40);
            beleg.A1Name1 = (address.FirstName + " " + address.LastName).Trim().Left(50);
            if (string.IsNullOrWhiteSpace(address.Company))
            {
                // Having no company - we set firstname + lastname to name1.
                beleg.A1Name2 = address.Addition;
                beleg.A1Zusatz = (address.CountryCode == "DE" ? string.Empty : address.StateCode);
            }
            else
            {
                // Having a company name - we only set the company name and the addtion.
                beleg.A1Name2 = beleg.A1Name1;
                beleg.A1Name1 = address.Company;
                beleg.A1Zusatz = (address.Addition + (address.CountryCode == "DE" ? string.Empty : " " + address.StateCode)).Trim().Left(64);
            }

            // Handle special Packstation address.
            if (!string.IsNullOrWhiteSpace(address.PackstationNumber) || !string.IsNullOrWhiteSpace(address.PostNumber))
            {
                beleg.A1Strasse = $"Packstation {address.PackstationNumber}";
                if (!string.IsNullOrWhiteSpace(beleg.A1Name2))
                {
                    beleg.A1Zusatz = (beleg.A1Name2 + (!string.IsNullOrWhiteSpace(beleg.A1Zusatz) ? " " + beleg.A1Zusatz : string.Empty)).Trim().Left(64);
                }

                beleg.A1Name2 = address.PostNumber;
            }

            return true;
        }

        /// <summary>
        /// Places order-level discounts into the Beleg's three header discount amounts; without
        /// discounts it succeeds without changing anything.
        /// </summary>
        protected bool AddDiscounts(Beleg beleg, OrderRequest order)
        {
            if (order.Discounts == null || order.Discounts.Count == 0)
            {
                return true;
            }

            var availableDiscountsCount = GetAvailableDiscounts(beleg);
            if (order.Vouchers != null)
            {
                // Any voucher that is not a medium of payment lowers the available count by one,
                // unless MapDiscountsToPaymentMethodAccount is configured.
                if (order.Vouchers.Any(voucher => voucher.IsMediumOfPayment == false) && string.IsNullOrWhiteSpace(SettingManager.Instance(order.ShopId).GetString(Setting.MapDiscountsToPaymentMethodAccount)))
                {
                    availableDiscountsCount--;
                }
            }

            // With no slot left the step fails instead of dropping discounts.
            if (availableDiscountsCount <= 0)
            {
                Logger.Error(nameof(OrderProcessor), nameof(AddDiscounts), OrderHelper.CreateOrderMessage(order, "No discount slot left"));
                return false;
            }

            var success = true;
            // Three strategies: one slot per discount when enough are free; otherwise one entry
            // per DiscountTypeUid group if the groups fit; otherwise one entry with the total.
            // E.g. types A, A, B with 2 free slots: 3 discounts do not fit, 2 groups do, so A's
            // values are summed under the translated "Rabatt-Summe" label and B keeps its own
            // label.
            if (availableDiscountsCount >= order.Discounts.Count)
            {
                foreach (var discount in order.Discounts)
                {
                    success &= SetDiscount(beleg, order, discount);
                }
            }
            else
            {
                var discountsGroupedByType = order.Discounts.GroupBy(gr => gr.DiscountTypeUid).ToList();
                if (discountsGroupedByType.Count <= availableDiscountsCount)
                {
                    foreach (var discountsOfType in discountsGroupedByType)
                    {
                        var label = discountsOfType.Count() == 1 ? discountsOfType.First().Label : order.Translate("Rabatt-Summe", true);
                        var summedUpValue = discountsOfType.Sum(s => s.Value);
                        success &= SetDiscount(beleg, order, true, summedUpValue, label);
                    }
                }
                else
                {
                    // With more groups than slots, all discount values are summed into a single
                    // entry.
                    var label = order.Translate("Rabatt-Summe", true);
                    var summedUpValue = order.Discounts.Sum(s => s.Value);
                    success = SetDiscount(beleg, order, true, summedUpValue, label);
                }
            }

            return success;
        }

        protected bool SetDiscount(Beleg beleg, OrderRequest order, OrderDiscount discount)
        {
            return SetDiscount(beleg, order, true, discount.Value, discount.Label);
        }

        /// <summary>
        /// Counts the header discount amounts that are still zero, so the result lies between 0 and
        /// 3.
        /// </summary>
        private static int GetAvailableDiscounts(Beleg beleg)
        {
            var availableDiscountsCount = 0;
            if (beleg.Rabattbetrag1 == 0.0M)
            {
                availableDiscountsCount++;
            }

            if (beleg.Rabattbetrag2 == 0.0M)
            {
                availableDiscountsCount++;
            }

            if (beleg.Rabattbetrag3 == 0.0M)
            {
                availableDiscountsCount++;
            }

            return availableDiscountsCount;
        }

        /// <summary>
        /// Hands the order's payment data to the first payment extension whose PaymentCondition
        /// matches the order's case-insensitively. saveBeleg tells ProcessOrder to save the
        /// document again and is set only once such an extension has been found.
        /// </summary>
        protected bool ProcessPaymentData(Beleg beleg, OrderRequest order, out bool saveBeleg)
        {
            saveBeleg = false;
            if (string.IsNullOrEmpty(order.PaymentData))
            {
                // No payment data was given - proceed without executing the process - return true
                return true;
            }

            // Trigger payment extension for the Payment Condition
            var paymentExtension = ExtensionComposer.Instance.GetExportedValues<Contract.IPaymentExtension>().FirstOrDefault(x => string.Equals(x.PaymentCondition, order.PaymentCondition, StringComparison.OrdinalIgnoreCase));
            if (paymentExtension == null)
            {
                // No Payment Extension found for given payment condition - proceed without executing the process - return true
                // This is necessary to support 1:1 Condition -> PaymentExtension Mapping.
                return true;
            }

            // Set before the call, so it is also true when the extension returns false or throws;
            // ProcessOrder only acts on it when this method returns true.
            saveBeleg = true;

            // Call the extension class ProcessPaymentData whith given beleg and paymentData. If fails or throws return false.
            try
            {
                return paymentExtension.ProcessPaymentData(order.PaymentData, beleg, order);
            }
            catch (Exception ex)
            {
                // The exception is logged and turned into a false return, which ProcessOrder
                // reports as a warning.
                Logger.Error(nameof(OrderProcessor), nameof(ProcessPaymentData), ex.Message, ex);
            }

            return false;
        }

        #endregion
    }
}
