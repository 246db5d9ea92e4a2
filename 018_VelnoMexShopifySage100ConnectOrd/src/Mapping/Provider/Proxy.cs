/*
 * Central access point for the mapping providers: the constructor registers every provider type
 * with an empty slot, and Get<T> creates, initializes with the shared IOfficeLine and caches a
 * provider on first request. The typed helper methods each forward to one provider's Get, so
 * callers never deal with provider instances directly.
 */
using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
	public class Proxy
	{
		/// <summary>
		/// Maps each registered provider type to its instance, or to null until first use.
		/// </summary>
		public Dictionary<Type, MappingProviderBase> AvailableMappingProvider = new Dictionary<Type, MappingProviderBase>();

		public IOfficeLine OfficeLine { get; private set; }

		public Proxy(IOfficeLine officeLine)
		{
			OfficeLine = officeLine;

			// Each type may be registered only once, because Dictionary.Add throws on a duplicate
			// key.
			Register<CustomerGroupMappingProvider>();
			Register<PaymentConditionMappingProvider>();
			Register<DispatchTypeMappingProvider>();
			Register<SurchargeTypeMappingProvider>();
			Register<SurchargeTaxationMappingProvider>();
			Register<TaxClassMappingProvider>();
			Register<TaxationMappingProvider>();
			Register<OrderAdditionalFieldMappingProvider>();
			Register<CountryTaxationMappingProvider>();
			Register<VoucherTypeMappingProvider>();
			Register<OrderTypeMappingProvider>();
			Register<UserFieldDefinitionProvider>();
		}

		/// <summary>
		/// Reserves a slot only; no instance is built until Get&lt;T&gt; asks for it.
		/// </summary>
		public void Register<T>()
			where T : MappingProviderBase, new()
			=> AvailableMappingProvider.Add(typeof(T), null);

		/// <summary>
		/// Returns null for an unregistered type, which would make the forwarding helpers below
		/// throw on the call.
		/// </summary>
		public T Get<T>()
			where T : MappingProviderBase, new()
		{
			if (!AvailableMappingProvider.TryGetValue(typeof(T), out var mappingProviderBase)) return null;
			if (mappingProviderBase == null)
			{
				// The instance is stored after Initialize returns, so if Initialize throws, the
				// slot stays null and the next call builds a new provider.
				mappingProviderBase = new T();
				mappingProviderBase.Initialize(OfficeLine);
				AvailableMappingProvider[typeof(T)] = mappingProviderBase;
			}

			return (T)mappingProviderBase;
		}

		public PaymentConditionMapping GetPaymentCondition(short shopId, string paymentCondition, string paymentMethod, int? paymentTermId, string ktoZahlungsKondition)
			=> Get<PaymentConditionMappingProvider>().Get(shopId, paymentCondition, paymentMethod, paymentTermId, ktoZahlungsKondition);

		public CustomerGroupMapping GetCustomerGroup(short shopId, int customerGroupId)
			=> Get<CustomerGroupMappingProvider>().Get(shopId, customerGroupId);

		public DispatchTypeMapping GetDispatchType(string dispatchLabel)
			=> Get<DispatchTypeMappingProvider>().Get(dispatchLabel);

		public SurchargeTypeMapping GetSurchargeType(short surchargeTypeId)
			=> Get<SurchargeTypeMappingProvider>().Get(surchargeTypeId);

		public SurchargeTaxationMapping GetSurchargeTaxation(int zuschlagId)
			=> Get<SurchargeTaxationMappingProvider>().Get(zuschlagId);

		public TaxClassMapping GetTaxClass(short taxClassId)
			=> Get<TaxClassMappingProvider>().Get(taxClassId);

		/// <summary>
		/// Overload of GetTaxClass that resolves by tax rate and country through
		/// TaxationMappingProvider, not by tax class id.
		/// </summary>
		public TaxationMapping GetTaxClass(decimal taxRate, string countryCode)
			=> Get<TaxationMappingProvider>().Get(taxRate, countryCode);

		public List<OrderAdditionalFieldMapping> GetOrderAdditionalFieldMappings(short shopId, string targetModel)
			=> Get<OrderAdditionalFieldMappingProvider>().Get(shopId, targetModel);

		public CountryTaxationMapping GetCountryTaxation(short shopId, string countryCode)
			=> Get<CountryTaxationMappingProvider>().Get(shopId, countryCode);

		public VoucherTypeMapping GetVoucherSurchargeMapping(short steuerklasse)
			=> Get<VoucherTypeMappingProvider>().Get(steuerklasse);

		public OrderTypeMapping GetOrderTypeMapping(short shopId, int customerGroupId, string locale)
			=> Get<OrderTypeMappingProvider>().Get(shopId, customerGroupId, locale);

		public UserFieldDefinition GetUserFieldDefinition(string sageClass, string field)
			=> Get<UserFieldDefinitionProvider>().Get(sageClass, field);
	}
}
