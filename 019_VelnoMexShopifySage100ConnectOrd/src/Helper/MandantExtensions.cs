/*
 * Extension methods on a Mandant that find or create the contact person (Ansprechpartner) for a
 * Shopify customer at an address, check an EU country code against the delivery-threshold table,
 * and look up a tax mode number from shop settings. GetOrCreateAnsprechpartner calls
 * GetAnsprechpartner first and builds and saves a new contact only when that lookup returns null.
 * Contacts are matched by mandant, address and two user-defined fields that hold the shop id and
 * the customer id. The one-argument Brexit overload reads setting 23 and passes the result to the
 * overload that chooses between settings 21 and 22.
 */
using System.Collections.Generic;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Tools;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper
{
    public static class MandantExtensions
    {
        /// <summary>
        /// UserDefinedField attribute name for Shop Id
        /// </summary>
        public const string UserAnsprechpartnerShopId = "USER_ShopifyShopId";

        /// <summary>
        /// UserDefinedField attribute name for CustomerId
        /// </summary>
        public const string UserAnsprechpartnerCustomerId = "USER_ShopifyCustomerId";

        public static AnsprechpartnerItem GetOrCreateAnsprechpartner(this Mandant mandant, AdressenItem adresse, CustomerRequest customer)
        {
            // The lookup comes first so that a returning customer with the same shop id and
            // customer id at this address reuses the existing contact and no duplicate is created.
            AnsprechpartnerItem result = GetAnsprechpartner(mandant, adresse, customer);
            if(result != null)
                return result;

            // Wenn dieser Ansprechpartner nicht gefunden wird, wird ein neuer erstellt
            AnsprechpartnerItem asp = mandant.MainDevice.Entities.Ansprechpartner.CreateItem();
            asp.Adresse = adresse.Adresse;
            asp.Mandant = adresse.Mandant;

            asp.Anrede = customer.Address.Title;
            asp.Vorname = customer.Address.FirstName;
            asp.Nachname = customer.Address.LastName;
            // The display name always gets the separating space, while ZuHaendenText is trimmed so
            // an empty title leaves no leading space: Anrede "", Vorname "Anna", Nachname "Berg"
            // gives " Anna Berg", trimmed to "Anna Berg".
            asp.Ansprechpartner = asp.Vorname + " " + asp.Nachname;
            asp.ZuHaendenText = (asp.Anrede + " " + asp.Vorname + " " + asp.Nachname).Trim();
            asp.Telefon = customer.Address.Phone;
            asp.Mobilfunk = customer.Address.MobilePhone;
            asp.Geburtsdatum = customer.DateOfBirth;
            asp.EMail = customer.Email;

            // These two values are the keys GetAnsprechpartner filters on, so this record is found
            // on the next order from the same customer.
            asp.UserDefinedFields[UserAnsprechpartnerShopId].Value = customer.ShopId;
            asp.UserDefinedFields[UserAnsprechpartnerCustomerId].Value = customer.CustomerId;

            // The item is saved before it is returned, so callers get a stored contact.
            asp.Save();

            return asp;
        }

        public static AnsprechpartnerItem GetAnsprechpartner(this Mandant mandant, AdressenItem adresse, CustomerRequest customer)
        {
            AnsprechpartnerItem result;

            var parameter = new QueryParameterList();
            // A contact matches only when all four clauses match: mandant id, address number, shop
            // id and customer id.
            parameter.AddClauseParameter("Mandant", mandant.Id);
            parameter.AddClauseParameter("Adresse", adresse.Adresse);
            parameter.AddClauseParameter(UserAnsprechpartnerShopId, customer.ShopId);
            parameter.AddClauseParameter(UserAnsprechpartnerCustomerId, customer.CustomerId);

            try
            {
                // Only a KeyNotFoundException is caught here and rethrown with a message about the
                // missing user columns. Other exceptions pass through unchanged, and a null result
                // is passed on for the caller to check.
                result = mandant.MainDevice.Entities.Ansprechpartner.GetItem(parameter);
            }
            catch(KeyNotFoundException e)
            {
                throw new Exception("Die Spalten KHKAnsprechpartner.USER_ShopId und KHKAnsprechpartner.USER_CustomerId fehlen!", e);
            }

            return result;
        }

        public static string GetEuLand(this Mandant mandant, string countryCode)
        {
            // The input code is converted to its EU form first. The mandant id is concatenated as
            // a number, and the code is quoted through SqlStringHelper. string.Empty is passed as
            // the last argument when no matching row exists.
            string euCountryCode = CountryCodeConverter.ConvertCountryCodeToEuCountryCode(countryCode);
            return mandant.MainDevice.Lookup.GetString("[Land]",
                "[KHKLieferschwellen] WITH (READUNCOMMITTED)",
                "[Mandant]=" + mandant.Id + " AND [Land]=" + SqlStringHelper.ToSqlString(euCountryCode),
                string.Empty);
        }

        /// <summary>
        /// Gets the Brexit Besteuerungsart with settings id 21-22
        /// </summary>
        public static short GetBrexitBesteuerungsart(this Mandant mandant, bool isTaxFree, short shopId)
        {
            string taxExcept = SettingManager.Instance(shopId).GetString(21);
            string taxModeFree = SettingManager.Instance(shopId).GetString(22);
            // Settings 21 and 22 hold the Kurzbezeichnung of a tax mode: isTaxFree selects setting
            // 22, otherwise setting 21 is used.
            string settingToUse = isTaxFree ? taxModeFree : taxExcept;

            // The tax mode number is resolved by its short description, with short.MinValue passed
            // as the last argument for the case where no row matches.
            return mandant.MainDevice.Lookup.GetInt16("[Nummer]", "[KHKBesteuerungsarten] WITH (READUNCOMMITTED)",
                "[Kurzbezeichnung]=" + SqlStringHelper.ToSqlString(settingToUse),
                short.MinValue);
        }

        /// <summary>
        /// Gets the Brexit Besteuerungsart.
        /// </summary>
        public static short GetBrexitBesteuerungsart(this Mandant mandant, short shopId)
        {
            // Setting 23
            var taxFree = SettingManager.Instance(shopId).GetBool(23);

            // Setting 23 is the flag that decides whether the tax-free mode (setting 22) or the
            // other mode (setting 21) is used.
            return mandant.GetBrexitBesteuerungsart(taxFree, shopId);
        }
    }
}
