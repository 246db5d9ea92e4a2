/*
 * Resolves a shop customer request to an ERP customer account (KontokorrentItem). It reuses an
 * existing account where it can and otherwise creates both an address and an account.
 * ProcessCustomer calls GetOrCreateCustomer, which first looks the account up through the customer
 * primary-key mapping table. It then searches active 'D' accounts by e-mail, and by customer group
 * unless the matching setting drops the group. CreateCustomer runs only when both lookups return
 * nothing. It reuses an active address with the same e-mail or fills a new one with FillAddress.
 * It then builds the account from the customer group mapping, sets tax fields through
 * SetCustomerTax and runs the ICustomerHooks around the save.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Data;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.OrderServiceExtension;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;
using logicbase.Common;
using logicbase.Common.DataAccess.Extensions;
using logicbase.OfficeLine.Common;
using Sagede.OfficeLine.Data.Entities.Main;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Tools;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using Sagede.OfficeLine.Data;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing
{
    using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
    using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
    using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
    using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;

    public class CustomerProcessor : ServiceBase, Core.Contract.ICustomerProcessor
    {
        /// <summary>
        /// Hooks are collected once, when the processor is built. They are called only in
        /// CreateCustomer, so accounts that already exist never reach BeforeSave or AfterSave.
        /// </summary>
        protected IEnumerable<ICustomerHooks> CustomerHooks { get; }
        /// <summary>
        /// Target model passed to SetAdditionals only when values are copied onto a newly built
        /// address. The calls for accounts pass no target model, so address mappings stay apart
        /// from account mappings.
        /// </summary>
        private const string CustomerAddressTargetModel = "CustomerAddress";

        public CustomerProcessor(IOfficeLine officeLineData) : base(officeLineData)
        {
            CustomerHooks = ExtensionComposer.Instance.GetExportedValues<ICustomerHooks>();
        }

        /// <summary>
        /// Never throws to the caller: every failure, caught exceptions included, comes back as a
        /// result with Success false and a Message. For a newly created account the SetAdditionals
        /// step below repeats the one inside CreateCustomer, and the account is saved a second
        /// time.
        /// </summary>
        public CustomerResult ProcessCustomer(CustomerRequest customer)
        {
            // The result starts as a failure, so each early return below only has to add a
            // Message.
            var result = new CustomerResult
            {
                Success = false,
                CustomerId = customer.CustomerId
            };

            try
            {
                var erpCustomer = GetOrCreateCustomer(customer);

                if (erpCustomer == null)
                {
                    Logger.Error(nameof(OrderProcessor), nameof(ProcessCustomer), customer.CreateCustomerMessage($"Could not create/find customer"));
                    result.Message = $"Could not create/find customer";
                    return result;
                }

                // The request is passed as both the customer and the source, so request-level
                // values go onto the account without a target model.
                if (!SetAdditionals(customer, erpCustomer, customer))
                {
                    Logger.Error(nameof(OrderProcessor), nameof(ProcessCustomer), customer.CreateCustomerMessage($"Could not transfer additional values"));
                    result.Message = $"Could not transfer additional values";
                    return result;
                }

                // This save also writes the additional values of accounts that were found rather
                // than created.
                erpCustomer.Save();
                result.ErpAccountNumber = erpCustomer.Kto;
                result.Success = true;

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(OrderProcessor), nameof(ProcessCustomer), customer.CreateCustomerMessage($"Uncaught exception: {ex}"), ex);
                // The message returned to the caller holds the stack trace as well as the
                // exception text.
                result.Message = $"Internal server error: {ex.Message}\n{ex.StackTrace}";
                return result;
            }
        }

        /// <summary>
        /// Unlike ProcessCustomer this does not catch exceptions. It returns null when creation
        /// fails.
        /// </summary>
        public KontokorrentItem GetOrCreateCustomer(CustomerRequest customer)
        {
            var kto = GetCustomer(customer);

            // The lifted comparison is false when kto is null or has no Adresse, so only an
            // existing account with an address gets its stored e-mail aligned with the request.
            if (kto?.Adresse > 0)
            {
                UpdateEmailAddress(AddressLibrary.GetAddress(kto.Adresse.Value), customer.Email);
            }

            // Creation is tried only when both lookups in GetCustomer come back null.
            return kto ?? CreateCustomer(customer);
        }

        /// <summary>
        /// The mapping table is searched first, then an e-mail match among active accounts. A
        /// missing customer group mapping ends the search with null, but only after the mapping
        /// lookup has already had its chance.
        /// </summary>
        private KontokorrentItem GetCustomer(CustomerRequest customer)
        {
            #region Find customer by Order->CustomerId[->ShopifyId]->Kto mapping

            if (TryGetKtoFromCustomerPrimaryKeyMapping(customer.ShopId, customer.CustomerId, out var kto))
            {
                // A mapped Kto whose account can no longer be loaded falls through to the e-mail
                // search instead of failing.
                var existingCustomer = GetCustomer(customer, kto);
                if (existingCustomer != null)
                {
                    return existingCustomer;
                }
            }

            #endregion Find customer by Order->CustomerId[->ShopifyId]->Kto mapping

            // The group is needed only for the Gruppe filter below, yet a missing mapping ends the
            // search even when e-mail-only matching is on.
            var customerGroup = MappingProviderProxy.GetCustomerGroup(customer.ShopId, customer.CustomerGroupId);

            if(customerGroup == null)
            {
                Logger.Error(nameof(OrderProcessor), nameof(GetCustomer), customer.CreateCustomerMessage($"Could not find a CustomerGroupMapping for CustomerGroupId '{customer.CustomerGroupId}'"));
                return null;
            }

            #region Find customer by AccountType and Email

            /*
                [I] The Account Type with prefix D or C (2021) does no longer exist. 
                The 'Kontoart' property is now part of 'KHKKontokorrent' ('KtoArt') and has one of the following values: 'C' or 'D'. Every account therefore is, in a way, reversed.
                However, customers can still have an account of type 'C', which normally reflects the account of a supplier.
                Likewise vendors can have an account of type 'D', which basically is a customer account.

                [II] When the setting UsingEmailAddressForCustomerMatching is 'true', the customer group is not part of the matching
                and the customer is linked by the email address only.
            */
            
            {
                var tableText =
                    $"[KHKKontokorrent] WITH (READUNCOMMITTED) " +
                    $"INNER JOIN [KHKAdressen] WITH (READUNCOMMITTED) " +
                    $"ON " +
                    $"[KHKAdressen].[Mandant] = [KHKKontokorrent].[Mandant] " +
                    $"AND " +
                    $"[KHKAdressen].[Adresse] = [KHKKontokorrent].[Adresse]";

                // Example: with e-mail matching off and group G, the filter checks Mandant, Gruppe
                // = G, EMail, Aktiv and KtoArt. With it on, the Gruppe clause is left out.
                var whereText =
                    $"[KHKKontokorrent].[Mandant]={Mandant.Id.ToString(CultureInfo.InvariantCulture)}" +
                    $"{(SettingManager.Instance(customer.ShopId).GetBool(Setting.UsingEmailAddressForCustomerMatching) ? String.Empty : $" AND [KHKKontokorrent].[Gruppe] = {customerGroup.CustomerGroup.ToSqlString()}")}" +
                    $" AND [KHKAdressen].[EMail] = {customer.Email.ToSqlString()}" +

                    /* (See comment [I]) */
                    $" AND [KHKKontokorrent].[Aktiv] = -1 AND [KHKKontokorrent].[KtoArt] = 'D'" +

                    $" ORDER BY [KHKKontokorrent].[Kto] DESC"; // Find customer with the highest Kto number

                // Lookup takes the first row, so the DESC ordering makes the highest Kto win among
                // several matches. With no match, kto is left blank or null, and
                // GetCustomer(customer, kto) treats that as not found.
                kto = Mandant.MainDevice.Lookup.GetString("[Kto]", tableText, whereText, null);
                return GetCustomer(customer, kto);
            }

            #endregion Find customer by AccountType and Email
        }

        /// <summary>
        /// Returns true with the Kto of the first row when the mapping table links this shop's
        /// customer id to an active 'D' account of the current Mandant. Otherwise it returns false
        /// with kto empty.
        /// </summary>
        private bool TryGetKtoFromCustomerPrimaryKeyMapping(short shopId, string customerId, out string kto)
        {
            kto = string.Empty;
            // Paired with CloseConnection in the finally block, which also runs on the early
            // return false.
            OpenConnection();
            try
            {
				// The table name comes from TableHelper for the Customer entity and is placed in
				// the SQL text. The customer, shop and Mandant values go in as parameters.
				var tablePrimaryKeys = TableHelper.TablePrimaryKeys("Customer"); 

				var commandText = $@"SELECT 
     [KHKKontokorrent].[Kto] AS [Kto] 
 FROM [{tablePrimaryKeys}] WITH (READUNCOMMITTED)
    INNER JOIN [KHKKontokorrent] WITH (READUNCOMMITTED) 
    ON [{tablePrimaryKeys}].[Kto] = [KHKKontokorrent].[Kto] 
    AND [{tablePrimaryKeys}].[Mandant] = [KHKKontokorrent].[Mandant]
WHERE 
    [KHKKontokorrent].[Aktiv] = -1 AND [KHKKontokorrent].[KtoArt] = 'D'
    AND [{tablePrimaryKeys}].[ShopifyId] = @CustomerId AND [{tablePrimaryKeys}].[Shopid] = @ShopId AND [{tablePrimaryKeys}].[Mandant] = @Mandant";

                var command = Connection.CreateCommand();
                command.CommandText = commandText;
                command.AppendStringParameter("@CustomerId", customerId);
                command.AppendInt32Parameter("@ShopId", shopId);
                command.AppendInt16Parameter("@Mandant", Mandant.Id);

                var reader = command.ExecuteReader();

                // Only the first row is read. With no ORDER BY, which row comes first when several
                // mappings match is left to the database.
                if (!reader.Read())
                {
                    return false;
                }

                kto = reader.GetString("Kto");
                reader.Close();
            }
            finally
            {
                CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Creates a new customer from a given Order.
        /// Note that 'IsGuest' orders will still create a 'customer' in Sage but will omit references to ShopifyId and ShopId.
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        private KontokorrentItem CreateCustomer(CustomerRequest customer)
        {
            // Repeats the check made in GetCustomer, so a missing mapping is logged in both
            // methods before null comes back.
            var customerGroup = MappingProviderProxy.GetCustomerGroup(customer.ShopId, customer.CustomerGroupId);

            if (customerGroup == null)
            {
                Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Could not find a CustomerGroupMapping for CustomerGroupId '{customer.CustomerGroupId}'"));
                return null;
            }

            // Looks for an active address in this Mandant with the same e-mail, with 0 as the
            // not-found value. With several matches, Lookup picks one with no ordering given.
            var addressId = Mandant.MainDevice.Lookup.GetInt32("[Adresse]", "[KHKAdressen] WITH (READUNCOMMITTED)", $"[KHKAdressen].[Mandant] = {Mandant.Id.ToString(CultureInfo.InvariantCulture)} AND [KHKAdressen].[Aktiv] = -1 AND [KHKAdressen].[EMail] = {customer.Email.ToSqlString()}", 0);
            AdressenItem address = null;

            if (addressId > 0)
            {
                address = AddressLibrary.GetAddress(addressId);
            }

            // A new address is built only when none was found or it could not be loaded. A reused
            // address keeps its fields and is not overwritten from the request.
            if (address == null)
            {
                address = AddressLibrary.CreateDefaultAddress();

                if (!FillAddress(address, customer.Address))
                {
                    Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Invalid customer address"));
                    return null;
                }

                address.EMail = customer.Email;
                address.Sprache = GetLanguage(customer);

                // The source is the request's address when present, otherwise the request itself
                // cast to Extensible.
                if (!SetAdditionals(customer, address, customer.Address ?? (Extensible)customer, CustomerAddressTargetModel))
                {
                    Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Could not transfer additional values to the address"));
                    return null;
                }

                // Saved here, before the account is created from address.Adresse.
                address.Save();
            }

            KontokorrentItem result;
            try
            {
                // An exception from creating the account is turned into a logged null return. An
                // address saved above stays in place.
                result = AccountLibrary.CreateDefaultAccount(address.Adresse, AccountTypes.Customer, customerGroup.CustomerTemplate);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Could not create customer: {ex.Message}"), ex);
                return null;
            }

            if (result == null)
            {
                Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Create Account failed"));
                return null;
            }

            // Guest accounts keep both shop user fields unset, just as GetCustomer(customer, kto)
            // leaves them untouched for guests.
            if (!customer.IsGuest)
            {
                result.UserDefinedFields["USER_ShopifyShopId"].Value = customer.ShopId;
                result.UserDefinedFields["USER_ShopifyCustomerId"].Value = customer.CustomerId;
            }

            result.KtoTyp = customerGroup.AccountType;
            // Booleans from the group mapping are stored as -1 for true and 0 for false.
            // Teillieferungen below follows the same pattern.
            result.Sammelkto = customerGroup.SummaryAccount ? (short)-1 : (short)0;
            result.Zahlungskond = customerGroup.PaymentCondition;
            result.Gruppe = customerGroup.CustomerGroup;
            result.Teillieferungen = customerGroup.PartialShipment ? (short)-1 : (short)0;
            // Preisliste is set through reflection and silently skipped when the account type has
            // no such property.
            result.GetType().GetProperty("Preisliste")?.SetValue(result, customerGroup.PriceList);
            result.Preiskennzeichen = customerGroup.FeeFlag;
            result.WKz = customerGroup.CurrencyCode;

            // A tax failure, such as a request without an address, is only logged. Creation goes
            // on with whatever tax fields the account already holds.
            if (!SetCustomerTax(customer, result))
            {
                Logger.Error(GetType().Name, nameof(SetCustomerTax), customer.CreateCustomerMessage("Could not set tax information"));
            }

            // Copied from the address, whether it was newly filled or reused.
            result.Matchcode = address.Matchcode;
            result.Aktiv = true;

            if (!SetAdditionals(customer, result, customer))
            {
                Logger.Error(nameof(OrderProcessor), nameof(CreateCustomer), customer.CreateCustomerMessage($"Could not transfer additional values"));
                return null;
            }

            // Hooks receive the request, the address and the account. BeforeSave can still change
            // the account, and AfterSave runs only after it is stored.
            foreach (var hook in CustomerHooks)
            {
                hook.BeforeSave(customer, address, result);
            }

            result.Save();

            foreach (var hook in CustomerHooks)
            {
                hook.AfterSave(customer, address, result);
            }

            return result;
        }

        /// <summary>
        /// Falls back to "D", with a warning, when the locale and shop give no language code.
        /// </summary>
        protected string GetLanguage(CustomerRequest customer)
        {
            var languageCode = GetLanguage(customer.Locale, customer.ShopId);

            if (languageCode != null)
            {
                return languageCode;
            }

            Logger.Warn(nameof(OrderProcessor), nameof(GetLanguage), customer.CreateCustomerMessage("Could not find Language with LanguageId: '" + customer.Locale + "', falling back to 'D'."));
            return "D";
        }

        /// <summary>
        /// Fills all fields we need for an OrderAddress + Matchcode.
        /// </summary>
        /// <param name="adresse"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        protected bool FillAddress(AdressenItem adresse, OrderAddress address)
        {
            adresse.Anrede = address.Title;
            // Street and house number are joined, trimmed and cut to 64 characters. City (40) and
            // name (50) are handled the same way, while title, country and postal code are copied
            // as they are.
            adresse.LieferStrasse = (address.Street + " " + address.HouseNumber).Trim().Left(64);
            adresse.LieferLand = address.CountryCode;
            adresse.LieferPLZ = address.PostalCode;
            adresse.LieferOrt = address.City.Trim().Left(40);
            adresse.Name1 = (address.FirstName + " " + address.LastName).Trim().Left(50);

            // Example: company 'Company X', names Ann and Lee, addition 'Floor 2', country AT,
            // state W gives Name1 'Company X', Name2 'Ann Lee' and LieferZusatz 'Floor 2 W'.
            // Without a company, Name2 is 'Floor 2' and LieferZusatz is 'W'. For DE the state code
            // is left out in both branches.
            if (string.IsNullOrWhiteSpace(address.Company))
            {
                adresse.Name2 = address.Addition;
                adresse.LieferZusatz = (address.CountryCode == "DE" ? string.Empty : address.StateCode);
            }
            else
            {
                adresse.Name2 = adresse.Name1;
                adresse.Name1 = address.Company;
                adresse.LieferZusatz = (address.Addition + (address.CountryCode == "DE" ? string.Empty : " " + address.StateCode)).Trim().Left(64);
            }

            // Either number switches to packstation form. The street becomes 'Packstation ' plus
            // the number, any Name2 is moved in front of LieferZusatz, and Name2 then holds the
            // post number.
            if (!string.IsNullOrWhiteSpace(address.PackstationNumber) || !string.IsNullOrWhiteSpace(address.PostNumber))
            {
                adresse.LieferStrasse = "Packstation " + address.PackstationNumber;

                if (!string.IsNullOrWhiteSpace(adresse.Name2))
                {
                    adresse.LieferZusatz = ((adresse.Name2 + (!string.IsNullOrWhiteSpace(adresse.LieferZusatz) ? " " + adresse.LieferZusatz : string.Empty))).Trim().Left(64);
                }

                adresse.Name2 = address.PostNumber;
            }

            adresse.Telefon = address.Phone;
            adresse.Mobilfunk = address.MobilePhone;
            adresse.Telefax = address.Fax;
            // Uses the final Name1, so for companies it starts with the company name, for example
            // 'Company X, Vienna'.
            adresse.Matchcode = (adresse.Name1 + ", " + adresse.LieferOrt).Trim().Left(50);
            adresse.Gruppe = "KD";

            // No field is validated, and the method returns true in every case.
            return true;
        }

        /// <summary>
        /// Returns null for a blank kto or an account that cannot be loaded. For non-guests it
        /// writes the shop id and customer id into the user fields and saves, so every non-guest
        /// hit writes to the database.
        /// </summary>
        protected KontokorrentItem GetCustomer(CustomerRequest customer, string kto)
        {
            if (string.IsNullOrWhiteSpace(kto))
            {
                return null;
            }

            var account = AccountLibrary.GetAccount(kto);

            if (account == null)
            {
                return null;
            }

            if (customer.IsGuest)
            {
                return account;
            }

            account.UserDefinedFields["USER_ShopifyShopId"].Value = customer.ShopId;
            account.UserDefinedFields["USER_ShopifyCustomerId"].Value = customer.CustomerId;
            account.Save();

            return account;
        }

        /// <summary>
        /// Sets the BESTKZ depending on the country of the delivery address and the mandant country
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="kto"></param>
        /// <returns></returns>
        protected bool SetCustomerTax(CustomerRequest customer, KontokorrentItem kto)
        {
            // Checked in order: address present, then the shop's country taxation mapping, then
            // home country, then non-EU, then EU. Example: an AT address, no mapping, home country
            // DE and an EU land returned for AT lead to SetCustomerTaxEU. It uses the request's
            // VatNo, or the account's current EUUStID when VatNo is blank.
            short shopId = customer.ShopId;
            if (customer.Address == null)
            {
                return false;
            }
            string countryCode = customer.Address.CountryCode;
            string postalCode = customer.Address.PostalCode;
            // The converter also takes the postal code, so the taxation country can differ from
            // the address country. The mapping and home-country checks use it, while the VAT
            // prefix check later uses the address country code.
            string taxationCountryCode = TaxationCountryConverter.ConvertCountryCodeToTaxationCountryCode(countryCode, postalCode);

            CountryTaxationMapping countryTaxationMapping = MappingProviderProxy.GetCountryTaxation(shopId, taxationCountryCode);

            if (countryTaxationMapping != null)
            {
                return SetCustomerTaxFromCountryTaxationMapping(kto, countryTaxationMapping.Besteuerungsart);
            }

            string homeCountryCode = SettingManager.Instance(shopId).GetString(Setting.HomeCountryCode);

            if (taxationCountryCode.Equals(homeCountryCode, StringComparison.InvariantCultureIgnoreCase))
            {
                return SetCustomerTaxDomestic(kto);
            }

            // A blank EU land sends the country down the non-EU path.
            string euLand = Mandant.GetEuLand(taxationCountryCode);

            if (string.IsNullOrWhiteSpace(euLand))
            {
                return SetCustomerTaxForeignCountry(kto, taxationCountryCode, shopId);
            }

            var ustId = string.IsNullOrWhiteSpace(customer.VatNo) ? kto.EUUStID : customer.VatNo;
            return SetCustomerTaxEU(kto, ustId, countryCode, euLand);
        }

        private bool SetCustomerTaxFromCountryTaxationMapping(KontokorrentItem kto, short besteuerungsart)
        {
            // A mapped Besteuerungsart replaces all derived logic, and the EU fields are cleared.
            kto.Besteuerung = besteuerungsart;
            kto.EULand = string.Empty;
            kto.EUUStID = string.Empty;

            return true;
        }

        private bool SetCustomerTaxDomestic(KontokorrentItem kto)
        {
            kto.Besteuerung = 1;
            kto.EULand = string.Empty;
            kto.EUUStID = string.Empty;

            return true;
        }

        private bool SetCustomerTaxForeignCountry(KontokorrentItem kto, string taxationCountryCode, short shopId)
        {
            // Only GB gets a shop-specific value from GetBrexitBesteuerungsart. Every other non-EU
            // country gets 0.
            short besteuerungsart = taxationCountryCode.Equals("GB", StringComparison.InvariantCultureIgnoreCase)
                ? Mandant.GetBrexitBesteuerungsart(shopId)
                : (short)0;
            kto.Besteuerung = besteuerungsart;
            kto.EULand = string.Empty;
            kto.EUUStID = string.Empty;

            return true;
        }

        private bool SetCustomerTaxEU(KontokorrentItem kto, string ustId, string countryCode, string euLand)
        {
            // Starts at 3 with EU land set. A VAT id, once present, is normalized by FixUstId and
            // always stored, but only a prefix match switches Besteuerung to 2 and clears
            // Preiskennzeichen. Example: if the converter gives 'AT' for AT, an id starting 'AT'
            // yields 2, while the same id on a DE address stays at 3.
            kto.Besteuerung = 3;
            kto.EULand = euLand;
            kto.EUUStID = string.Empty;

            if (string.IsNullOrWhiteSpace(ustId))
            {
                return true;
            }

            ustId = ustId.FixUstId();
            kto.EUUStID = ustId;

            var expectedVatNoPrefix = VatNoConverter.ConvertCountryCodeToVatNoPrefix(countryCode);

            if (ustId.StartsWith(expectedVatNoPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                kto.Besteuerung = 2;
                kto.Preiskennzeichen = false;
            }

            return true;
        }

        /// <summary>
        /// Passes this processor's MappingProviderProxy to the request's extension method. A null
        /// targetModel is used for account-level values.
        /// </summary>
        protected bool SetAdditionals(CustomerRequest customer, object destination, Extensible source, string targetModel = null)
        {
            return customer.SetAdditionals(destination, source, MappingProviderProxy, targetModel);
        }

        /// <summary>
        /// The comparison ignores case, so a change in letter case only is neither written nor
        /// saved. An empty request e-mail never clears the stored one.
        /// </summary>
        private static void UpdateEmailAddress(AdressenItem address, string customerEmailAddress)
        {
            if (address == null || string.IsNullOrEmpty(customerEmailAddress))
            {
                return;
            }

            if (string.Equals(customerEmailAddress, address.EMail, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            address.EMail = customerEmailAddress;
            address.Save();
        }
    }
}
