/*
 * Applies the additional field mapping to a Sage order service object: picks the model name from
 * the source type, loads the shop's rows for it, finds the destination's UserProperties collection
 * by reflection and hands both to AdditionalFieldWriter wrapped in a DocumentUserFieldTarget.
 * Every log line is prefixed with the shop and order ids of the request.
 */
using System.Reflection;

using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;

using Sagede.OfficeLine.Engine;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper
{
    public static class OrderHelper
    {
        /// <summary>
        /// Order destinations expose their USER fields under this property name, not under
        /// UserDefinedFields as on the customer side.
        /// </summary>
        private const string UserFieldsProperty = "UserProperties";

        /// <summary>
        /// Applies the additional field mapping to one of the Sage 100 order service objects
        /// that carry <see cref="UserDefinedFieldCollection"/> objects.
        /// </summary>
        /// <returns><c>false</c> if a configured field cannot be transferred and the rule demands an abort; otherwise <c>true</c>.</returns>
        public static bool SetAdditionals(OrderRequest order, object destination, Extensible source, Mapping.Provider.Proxy mappingProviderProxy)
        {
            var sourceType = source.GetType();
            var destinationType = destination.GetType();

            // An OrderRequest source maps to the model "Order"; any other source type uses its
            // class name unchanged.
            var model = sourceType.Name == "OrderRequest" ? "Order" : sourceType.Name;
            var mappings = mappingProviderProxy.GetOrderAdditionalFieldMappings(order.ShopId, model);
            // Returning before the reflection lookup means destinations without UserProperties
            // raise no error when nothing is configured for them.
            if (mappings.Count == 0)
            {
                // Nothing configured for this model -- no property lookup, no error messages.
                return true;
            }

            var propertyInfo = destinationType.GetProperty(UserFieldsProperty);
            if (propertyInfo == null)
            {
                Logger.Error(nameof(OrderHelper), System.Reflection.MethodBase.GetCurrentMethod()?.Name, CreateOrderMessage(order, $"UserDefinedFields not supported in object '{destinationType.Name}'"));
                return false;
            }

            // A missing property or a value of another type is logged and returns false, which the
            // caller treats like an abort.
            if (propertyInfo.GetValue(destination) is not UserDefinedFieldCollection userFields)
            {
                Logger.Error(nameof(OrderHelper), System.Reflection.MethodBase.GetCurrentMethod()?.Name, CreateOrderMessage(order, $"'UserProperties' in object '{destinationType.Name}' did not yield a UserDefinedFieldCollection"));
                return false;
            }

            // Routes the writer's messages into Logger with the order prefix, at the level the
            // writer chose.
            var writer = new AdditionalFieldWriter(
                reportError: message => Logger.Error(nameof(OrderHelper), nameof(SetAdditionals), CreateOrderMessage(order, message)),
                reportWarning: message => Logger.Warn(nameof(OrderHelper), nameof(SetAdditionals), CreateOrderMessage(order, message)),
                reportDebug: message => Logger.Debug(nameof(OrderHelper), nameof(SetAdditionals), CreateOrderMessage(order, message)));

            return writer.Write(mappings, source, new DocumentUserFieldTarget(userFields), DescribeTarget(destinationType.Name));
        }

        /// <summary>
        /// Known Sage types get a German display name for messages; any other type name is used as
        /// it stands.
        /// </summary>
        private static string DescribeTarget(string destinationTypeName) => destinationTypeName switch
        {
            "Beleg" => "Beleg",
            "BelegPosition" => "Belegposition",
            "BelegZuschlag" => "Belegzuschlag",
            _ => destinationTypeName
        };

        /// <summary>
        /// Produces "[ShopId/OrderId] message".
        /// </summary>
        public static string CreateOrderMessage(OrderRequest order, string message)
        {
            return $"[{order.ShopId}/{order.OrderId}] {message}";
        }
    }
}
