/*
 * Caches, per shop and target model, the ordered list of rules that copy a Shopify value into a
 * user field. ProcessMapping parses the source kind and error behaviour through
 * OrderAdditionalFieldMapping's helpers and drops rows with an unparseable source kind. Get
 * returns the cached list for a shop and target, or an empty list.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    /// <summary>Mapping provider for SC_Config_OrderAdditionalFieldMapping: which Shopify values go into
    /// which user fields of a target document. Rows with an unknown source kind are logged and skipped.</summary>
    public class OrderAdditionalFieldMappingProvider : MappingProviderBase
    {
        // Keyed by shop, then by target model.
        private readonly Dictionary<short, Dictionary<string, List<OrderAdditionalFieldMapping>>> _mappings =
            new Dictionary<short, Dictionary<string, List<OrderAdditionalFieldMapping>>>();

        public override string TableName
        {
            get { return "SC_Config_OrderAdditionalFieldMapping"; }
        }

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16("Mandant");
            var shopId = reader.GetInt16("ShopId");
            var targetModel = reader.GetString("TargetModel");
            var sourceKindText = reader.GetString("SourceKind");
            var sourceField = reader.GetString("SourceField");
            var userField = reader.GetString("UserField");
            // A NULL, empty or unknown OnError becomes Warn. For example, " warn " trims and
            // matches case-insensitively, while "7" parses as a number but fails IsDefined and so
            // also becomes Warn.
            var onError = OrderAdditionalFieldMapping.ParseErrorBehaviour(reader.IsDBNull("OnError") ? null : reader.GetString("OnError"));

            AdditionalFieldSourceKind sourceKind;
            // Parsing is case-insensitive, so "orderproperty" is accepted. A numeric text such as
            // "99" fails the IsDefined check, so that row is logged and skipped.
            if (!OrderAdditionalFieldMapping.TryParseSourceKind(sourceKindText, out sourceKind))
            {
                Logger.Error(GetType().Name, nameof(ProcessMapping),
                    $"Unknown SourceKind '{sourceKindText}' for target '{targetModel}' and user field " +
                    $"'{userField}' (shop {shopId}). The row is ignored; allowed are OrderProperty, " +
                    "OrderMetafield, CustomerMetafield, LineItemAttribute and Extension.");
                return;
            }

            Dictionary<string, List<OrderAdditionalFieldMapping>> shopMappings;
            if (!_mappings.TryGetValue(shopId, out shopMappings))
            {
                _mappings.Add(shopId, shopMappings = new Dictionary<string, List<OrderAdditionalFieldMapping>>());
            }

            List<OrderAdditionalFieldMapping> targetMappings;
            if (!shopMappings.TryGetValue(targetModel, out targetMappings))
            {
                // Target model keys use the default case-sensitive string comparer, so callers
                // must pass the same spelling as the table.
                shopMappings.Add(targetModel, targetMappings = new List<OrderAdditionalFieldMapping>());
            }

            // No duplicate check is made. Several rows for the same user field are all kept, in
            // the order the unsorted base query returns them.
            targetMappings.Add(new OrderAdditionalFieldMapping(mandant, shopId, targetModel, sourceKind, sourceField, userField, onError));
        }

        /// <summary>Configured transfers for one shop and target document, in load order;
        /// empty list when nothing is configured.</summary>
        public List<OrderAdditionalFieldMapping> Get(short shopId, string targetModel)
        {
            Dictionary<string, List<OrderAdditionalFieldMapping>> shopMappings;
            if (!_mappings.TryGetValue(shopId, out shopMappings))
            {
                // Misses return a new empty list, but hits return the cached list itself, so
                // changing a returned list changes later results.
                return new List<OrderAdditionalFieldMapping>();
            }

            List<OrderAdditionalFieldMapping> targetMappings;
            return shopMappings.TryGetValue(targetModel, out targetMappings) ? targetMappings : new List<OrderAdditionalFieldMapping>();
        }
    }
}
