/*
 * Caches order-type rules per shop, keyed by customer group and locale. A NULL group is stored as
 * 0 and a NULL language as "*". Get tries the exact pair first, then the group with any locale,
 * then group 0 with the locale, then group 0 with any locale. Rows with a blank Belegart or a
 * repeated key are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    public class OrderTypeMappingProvider : MappingProviderBase
    {
        /// <summary>
        /// Tuple compares by value, so two keys with equal group and locale match.
        /// </summary>
        private readonly Dictionary<short, Dictionary<Tuple<int, string>, OrderTypeMapping>> _orderTypeMappings = new Dictionary<short, Dictionary<Tuple<int, string>, OrderTypeMapping>>();
        private const string ColumnCustomerGroupId = "CustomerGroupId";
        private const string ColumnLanguageId = "LanguageId";
        private const string ColumnOrderType = "Belegart";
        private const string ColumnMandant = "Mandant";
        private const string ColumnShopId = "ShopId";

        public override string LookupCommand {
            // The ISNULL terms sort with the same substitutions that ProcessMapping applies. With
            // them, the first of two colliding rows in this order is the one kept.
            get { return base.LookupCommand + " ORDER BY [ShopId], ISNULL([CustomerGroupId], 0), ISNULL([LanguageId], 0)"; }
        }

        public override void ProcessMapping(DbDataReader reader)
        {
            // A NULL group becomes 0, so a NULL row and an explicit group 0 row in the same shop
            // count as duplicates.
            var customerGroupId = reader.GetNullableInt32(ColumnCustomerGroupId) ?? 0;
            // * is the wildcard for languages
            var locale = reader.IsDBNull(reader.GetOrdinal(ColumnLanguageId)) ? "*" : reader.GetInt16(ColumnLanguageId).ToString();
            var belegart = reader.GetString(ColumnOrderType);
            var mandant = reader.GetInt16(ColumnMandant);
            var shopId = reader.GetInt16(ColumnShopId);

            // The shop entry is created before Belegart is checked, so a shop whose rows are all
            // rejected still has an empty dictionary and Get returns null for it.
            if (!_orderTypeMappings.ContainsKey(shopId))
            {
                _orderTypeMappings.Add(shopId, new Dictionary<Tuple<int, string>, OrderTypeMapping>());
            }
            var shopwareMapping = _orderTypeMappings[shopId];

            var key = new Tuple<int, string>(customerGroupId, locale);
            // Eintraege ohne gueltige Belegart werden verworfen.
            OrderTypeMapping orderTypeMapping;
            if (string.IsNullOrWhiteSpace(belegart))
            {
                var message = string.Format("No valid order type specified for ShopId: {0} Locale: {1} CustomerGroupId: {2} Mandant: {3}!",
                    shopId, locale, customerGroupId, mandant);
                Logger.Error(GetType().Name, MethodBase.GetCurrentMethod().Name, message);
                return;
            }

            // Duplicates are logged and skipped here rather than left to throw from Add.
            if (shopwareMapping.ContainsKey(key))
            {
                var message = string.Format("Duplicate entry found for ShopId: {0} LanguageId: {1} CustomerGroupId: {2} Mandant: {3}!",
                    shopId, locale, customerGroupId, mandant);
                Logger.Error(GetType().Name, MethodBase.GetCurrentMethod().Name, message);
                return;
            }

            orderTypeMapping = new OrderTypeMapping(mandant, shopId, customerGroupId, locale, belegart);
            shopwareMapping.Add(key, orderTypeMapping);
        }

        /// <summary>
        /// For example, if shop 1 has rows (5,"*") and (0,"2"), Get(1, 5, "2") misses (5,"2") and
        /// then hits (5,"*"). The group rule wins over the locale rule.
        /// </summary>
        public OrderTypeMapping Get(short shopId, int customerGroupId, string locale)
        {
            Dictionary<Tuple<int, string>, OrderTypeMapping> ordertypePerShop;
            if (!_orderTypeMappings.TryGetValue(shopId, out ordertypePerShop))
            {
                return null;
            }

            OrderTypeMapping orderTypeMapping;

            var fullKey = new Tuple<int, string>(customerGroupId, locale);
            if (ordertypePerShop.TryGetValue(fullKey, out orderTypeMapping))
            {
                return orderTypeMapping;
            }

            var groupKey = new Tuple<int, string>(customerGroupId, "*");
            if (ordertypePerShop.TryGetValue(groupKey, out orderTypeMapping))
            {
                return orderTypeMapping;
            }

            // Customer group may not be specified at all
            var localeKey = new Tuple<int, string>(0, locale);
            if (ordertypePerShop.TryGetValue(localeKey, out orderTypeMapping))
            {
                return orderTypeMapping;
            }

            var fallbackKey = new Tuple<int, string>(0, "*");
            if (ordertypePerShop.TryGetValue(fallbackKey, out orderTypeMapping))
            {
                return orderTypeMapping;
            }

            // Reached when none of the four keys exists for the shop.
            return null;
        }

        public override string TableName { get; } = "SC_Config_OrderTypeMapping";
    }
}
