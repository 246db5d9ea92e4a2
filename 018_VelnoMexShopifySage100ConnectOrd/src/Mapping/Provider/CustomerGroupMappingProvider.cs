/*
 * Loads customer-group rows per shop, with customer group 0 serving as the shop's default row. Any
 * NULL column in a later row takes its value from that default. Because rows are read in ascending
 * ShopId and CustomerGroupId order, group 0 is cached before any higher group of the same shop.
 * Get only returns exact matches.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    public class CustomerGroupMappingProvider : MappingProviderBase
    {
        /// <summary>
        /// Outer key is ShopId and inner key is CustomerGroupId. The inner entry under
        /// DefaultCustomerGroup supplies fallback values for later rows.
        /// </summary>
        private readonly Dictionary<short, Dictionary<int, CustomerGroupMapping>> _customerGroupMappings = new Dictionary<short, Dictionary<int, CustomerGroupMapping>>();
        private const short DefaultCustomerGroup = 0;

        public override string LookupCommand
        {
            // The ordering puts group 0 first within each shop, which lets later rows find
            // defaultMapping already cached.
            get { return base.LookupCommand + " ORDER BY [ShopId], [CustomerGroupId]"; }
        }

        public override string TableName => "SC_Config_CustomerGroupMapping";

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16("Mandant");
            var shopId = reader.GetInt16("ShopId");
            var customerGroupId = reader.GetInt32("CustomerGroupId");

            Dictionary<int, CustomerGroupMapping> customerMapping = null;
            // Stays null for the first row of a shop, so that row needs every column filled. Any
            // NULL column in it ends in the catch block below.
            CustomerGroupMapping defaultMapping = null;
            // Create mapping dictionary for the shop
            if (!_customerGroupMappings.TryGetValue(shopId, out customerMapping))
            {
                customerMapping = new Dictionary<int, CustomerGroupMapping>();
                _customerGroupMappings.Add(shopId, customerMapping);
            }
            // Extract default mapping if already exists
            else
            {
                customerMapping.TryGetValue(DefaultCustomerGroup, out defaultMapping);
            }

            try
            {
                // Missing values are taken from the default mapping
                var customerTemplate = reader.IsDBNull("CustomerTemplate") ? defaultMapping.CustomerTemplate : reader.GetString("CustomerTemplate");
                var accountType = reader.IsDBNull("AccountType") ? defaultMapping.AccountType : reader.GetInt16("AccountType");
                var summaryAccount = reader.IsDBNull("SummaryAccount") ? defaultMapping.SummaryAccount : reader.GetBoolean("SummaryAccount");
                var paymentCondition = reader.IsDBNull("PaymentCondition") ? defaultMapping.PaymentCondition : reader.GetString("PaymentCondition");
                var customerGroup = reader.IsDBNull("CustomerGroup") ? defaultMapping.CustomerGroup : reader.GetString("CustomerGroup");
                var partialShipment = reader.IsDBNull("PartialShipment") ? defaultMapping.PartialShipment : reader.GetBoolean("PartialShipment");
                // For example, if shop 1's group 0 row has PriceList 3 and group 5 has PriceList
                // NULL, group 5 is stored with PriceList 3.
                var priceList = reader.IsDBNull("PriceList") ? defaultMapping.PriceList : reader.GetInt32("PriceList");
                var feeFlag = reader.IsDBNull("FeeFlag") ? defaultMapping.FeeFlag : reader.GetBoolean("FeeFlag");
                var currencyCode = reader.IsDBNull("CurrencyCode") ? defaultMapping.CurrencyCode : reader.GetString("CurrencyCode");

                var mapping = new CustomerGroupMapping(mandant, shopId, customerGroupId, customerTemplate, accountType, summaryAccount,
                                                       paymentCondition, customerGroup, partialShipment, priceList, feeFlag, currencyCode);
                // A repeated group id throws ArgumentException here. It is not caught in this
                // method; LoadMappings logs it and skips the row.
                customerMapping.Add(customerGroupId, mapping);
            }
            catch (System.NullReferenceException ex)
            {
                // Reached when a column is NULL and the shop has no default row loaded. The row is
                // dropped, so Get later returns null for that group.
                Logger.Error(GetType().Name, "ProcessMapping", $"No default values found/missing value for ShopId {shopId}/CustomerGroupId {customerGroupId}: {ex.Message}", ex);
                return;
            }
        }

        /// <summary>
        /// Returns null for an unknown shop or group. No fallback to group 0 happens at lookup
        /// time.
        /// </summary>
        public CustomerGroupMapping Get(short shopId, int customerGroupId)
        {
            Dictionary<int, CustomerGroupMapping> mappings;
            if (!_customerGroupMappings.TryGetValue(shopId, out mappings))
            {
                return null;
            }

            CustomerGroupMapping customerGroupList;
            return mappings.TryGetValue(customerGroupId, out customerGroupList) ? customerGroupList : null;
        }
    }
}
