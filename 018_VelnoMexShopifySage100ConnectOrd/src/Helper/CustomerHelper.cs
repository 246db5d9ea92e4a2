using System.Reflection;

using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;

using Sagede.OfficeLine.Data.Entities;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper
{
    public static class CustomerHelper
    {
        private const string UserFieldsProperty = "UserDefinedFields";

        /// <summary>
        /// Applies the additional field mapping to a Sage 100 object holding a
        /// UserDefinedFields collection (account or address).
        /// </summary>
        /// <param name="customer">The CustomerRequest; used to filter the mapping and for messages.</param>
        /// <param name="destination">The Sage object holding a UserDefinedFields collection.</param>
        /// <param name="source">The object the configured values are read from.</param>
        /// <param name="mappingProviderProxy">The mapping provider proxy.</param>
        /// <param name="targetModel">
        /// The model name used to filter the mapping rows; defaults to 'Customer' for a
        /// CustomerRequest and to the source type's name otherwise.
        /// </param>
        /// <returns><c>false</c> if a configured field cannot be transferred and the rule demands an abort; otherwise <c>true</c>.</returns>
        public static bool SetAdditionals(this CustomerRequest customer, object destination, Extensible source, Mapping.Provider.Proxy mappingProviderProxy, string targetModel = null)
        {
            var sourceType = source.GetType();
            var destinationType = destination.GetType();

            targetModel ??= (sourceType.Name == "CustomerRequest" ? "Customer" : sourceType.Name);
            var mappings = mappingProviderProxy.GetOrderAdditionalFieldMappings(customer.ShopId, targetModel);
            if (mappings.Count == 0)
            {
                // Nothing configured for this model -- no property lookup, no error messages.
                return true;
            }

            var propertyInfo = destinationType.GetProperty(UserFieldsProperty);
            if (propertyInfo == null)
            {
                Logger.Error(nameof(CustomerHelper), System.Reflection.MethodBase.GetCurrentMethod()?.Name, CreateCustomerMessage(customer, $"UserDefinedFields not supported in object '{destinationType.Name}'"));
                return false;
            }

            var sageClass = ResolveSageClass(destinationType.Name);
            if (sageClass == null || propertyInfo.GetValue(destination) is not UserDefinedFieldValueCollection userFields)
            {
                Logger.Error(nameof(CustomerHelper), System.Reflection.MethodBase.GetCurrentMethod()?.Name, CreateCustomerMessage(customer, $"'UserDefinedFields' in object '{destinationType.Name}' did not yield a UserDefinedFieldValueCollection of a known Sage class"));
                return false;
            }

            var userFieldSet = new EntityUserFieldTarget(userFields, @field => mappingProviderProxy.GetUserFieldDefinition(sageClass, @field));

            var writer = new AdditionalFieldWriter(
                reportError: message => Logger.Error(nameof(CustomerHelper), nameof(SetAdditionals), CreateCustomerMessage(customer, message)),
                reportWarning: message => Logger.Warn(nameof(CustomerHelper), nameof(SetAdditionals), CreateCustomerMessage(customer, message)),
                reportDebug: message => Logger.Debug(nameof(CustomerHelper), nameof(SetAdditionals), CreateCustomerMessage(customer, message)));

            return writer.Write(mappings, source, userFieldSet, DescribeTarget(destinationType.Name));
        }

        /// <summary>
        /// The USysClassFields class of a Sage destination type, or <c>null</c> if it is unknown.
        /// </summary>
        private static string ResolveSageClass(string destinationTypeName) => destinationTypeName switch
        {
            "KontokorrentItem" => UserFieldDefinitionProvider.AccountClass,
            "AdressenItem" => UserFieldDefinitionProvider.AddressClass,
            _ => null
        };

        private static string DescribeTarget(string destinationTypeName) => destinationTypeName switch
        {
            "KontokorrentItem" => "Kontokorrent",
            "AdressenItem" => "Adresse",
            _ => destinationTypeName
        };

        public static string CreateCustomerMessage(this CustomerRequest customer, string message)
        {
            return $"[{customer.ShopId}/{customer.CustomerId}] {message}";
        }
    }
}
