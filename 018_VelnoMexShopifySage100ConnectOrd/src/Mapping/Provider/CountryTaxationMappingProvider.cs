/*
 * Caches the tenant's rows of SC_Config_CountryTaxationMapping in memory. The base class's
 * LoadMappings feeds each row to ProcessMapping, which files it under its shop and then its
 * country code. Get answers every lookup from that cache without querying the database, and
 * returns null when either the shop or the country is missing.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    /// <summary>Mapping of shipping countries per shop to a taxation category
    /// (<see cref="CountryTaxationMapping"/>, table SC_Config_CountryTaxationMapping).</summary>
    public class CountryTaxationMappingProvider : MappingProviderBase
    {
        /// <summary>
        /// Outer key is ShopId and inner key is the country code. The inner dictionary uses the
        /// default string comparer, so "de" and "DE" are different keys.
        /// </summary>
        private readonly Dictionary<short, Dictionary<string, CountryTaxationMapping>> _countryTaxationMappings = new Dictionary<short, Dictionary<string, CountryTaxationMapping>>();

        private const string ColMandant = "Mandant";
        private const string ColShopId = "ShopId";
        private const string ColCountryCode = "CountryCode";
        private const string ColBesteuerungsart = "Besteuerungsart";

        public override string TableName
        {
            get { return "SC_Config_CountryTaxationMapping"; }
        }

        public override string LookupCommand
        {
            get { return base.LookupCommand + " ORDER BY [ShopId], [CountryCode]"; }
        }

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16(ColMandant);
            var shopId = reader.GetInt16(ColShopId);
            // A NULL country code is stored under the empty string, so a NULL code and an empty
            // code in the same shop collide as duplicates.
            var countryCode = reader.IsDBNull(ColCountryCode) ? string.Empty : reader.GetString(ColCountryCode);
            var taxationCategory = reader.GetInt16(ColBesteuerungsart);

            Dictionary<string, CountryTaxationMapping> byCountry;
            if (!_countryTaxationMappings.TryGetValue(shopId, out byCountry))
            {
                byCountry = new Dictionary<string, CountryTaxationMapping>();
                _countryTaxationMappings.Add(shopId, byCountry);
            }

            var mapping = new CountryTaxationMapping(mandant, shopId, countryCode, taxationCategory);
            // Add throws ArgumentException on a repeated shop/country pair. LoadMappings catches
            // it, logs it and skips the row, so the first row in ShopId, CountryCode order is the
            // one kept.
            byCountry.Add(countryCode, mapping);
        }

        /// <summary>Taxation mapping for the shipping country within a shop. Returns null when the shop or
        /// country is unmapped.</summary>
        public CountryTaxationMapping Get(short shopId, string countryCode)
        {
            Dictionary<string, CountryTaxationMapping> byCountry;
            if (!_countryTaxationMappings.TryGetValue(shopId, out byCountry))
            {
                return null;
            }

            CountryTaxationMapping mapping;
            // countryCode must not be null, because Dictionary.TryGetValue throws on a null key.
            return byCountry.TryGetValue(countryCode, out mapping) ? mapping : null;
        }
    }
}
