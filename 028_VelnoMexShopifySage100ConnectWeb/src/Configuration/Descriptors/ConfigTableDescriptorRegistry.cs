/*
 * Holds the fixed set of table descriptors. They are built once in the constructor, checked, and
 * then indexed by key. All returns them in the declared order, and Find looks one up by key,
 * ignoring case. An invalid descriptor throws InvalidOperationException during construction, so a
 * bad descriptor stops the registry from being created at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

public sealed class ConfigTableDescriptorRegistry : IConfigTableDescriptorRegistry
{
    /// <summary>
    /// Lookup index built from _ordered. Keys compare case-insensitively, so Find("Carriers")
    /// returns the "carriers" descriptor.
    /// </summary>
    private readonly Dictionary<string, ConfigTableDescriptor> _byKey;
    /// <summary>
    /// Keeps the declaration order of the list below. All exposes this order unchanged.
    /// </summary>
    private readonly List<ConfigTableDescriptor> _ordered;

    public ConfigTableDescriptorRegistry()
    {
        // Each Create call builds a new descriptor instance. The position in this list is the
        // order that All returns.
        _ordered =
        [
            CustomerGroupMappingDescriptor.Create(),
            PaymentConditionMappingDescriptor.Create(),
            MediumOfPaymentGatewayMappingDescriptor.Create(),
            DispatchTypeMappingDescriptor.Create(),
            OrderTypeMappingDescriptor.Create(),
            TaxClassMappingDescriptor.Create(),
            TaxationMappingDescriptor.Create(),
            CountryTaxationMappingDescriptor.Create(),
            SurchargeTypeMappingDescriptor.Create(),
            VoucherTypeMappingsDescriptor.Create(),
            LocaleMappingsDescriptor.Create(),
            OrderTranslationsDescriptor.Create(),
            OrderAdditionalFieldMappingDescriptor.Create(),
            CarrierMappingDescriptor.Create(),
            PriceCalculationMappingDescriptor.Create(),
            CountryOfOriginMappingDescriptor.Create(),
            UnitPriceMeasurementMappingDescriptor.Create(),
            MetafieldMappingsDescriptor.Create(),
            MarketDescriptor.Create(),
            CatalogDescriptor.Create(),
            CatalogPriceListDescriptor.Create(),
            CatalogDiscountListDescriptor.Create(),
            ShopsDescriptor.Create(),
            PropertiesDescriptor.Create(),
            SingleSourceMappingsDescriptor.Create(),
            ObjectOperationsDescriptor.Create(),
            ShopObjectRelationsDescriptor.Create(),
            ShopObjectApprovalMappingsDescriptor.Create(),
            PrimaryKeyDefinitionsDescriptor.Create(),
            ShopifyCarrierDescriptor.Create(),
            SettingsDescriptor.Create(),
            WebUsersDescriptor.Create(),
        ];

        // Validation runs before the dictionary is built. A duplicate key therefore fails with a
        // German message that names the key, instead of an ArgumentException from ToDictionary.
        Validate(_ordered);
        _byKey = _ordered.ToDictionary(descriptor => descriptor.Key, StringComparer.OrdinalIgnoreCase);
    }

    public IReadOnlyList<ConfigTableDescriptor> All => _ordered;

    /// <summary>
    /// Returns null for an unknown key. A null key throws, because Dictionary lookups reject null.
    /// </summary>
    public ConfigTableDescriptor? Find(string key) =>
        _byKey.GetValueOrDefault(key);

    private static void Validate(IReadOnlyList<ConfigTableDescriptor> descriptors)
    {
        // Duplicates are grouped ignoring case, the same way the dictionary compares. "catalogs"
        // and "Catalogs" would therefore clash here.
        var duplicate = descriptors.GroupBy(descriptor => descriptor.Key, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate != null)
            throw new InvalidOperationException(
                $"Doppelter Deskriptor-Schlüssel '{duplicate.Key}'.");

        foreach (var descriptor in descriptors)
            ValidateDescriptor(descriptor);
    }

    private static void ValidateDescriptor(ConfigTableDescriptor descriptor)
    {
        if (string.IsNullOrWhiteSpace(descriptor.HelpText))
            throw new InvalidOperationException(
                $"Deskriptor '{descriptor.Key}' hat keinen Hilfetext.");

        // A descriptor with a CustomRoute only needs help text. The column rules below apply only
        // to generic tables.
        if (!descriptor.IsGeneric)
            return;

        if (descriptor.Columns.Count == 0)
            throw new InvalidOperationException(
                $"Deskriptor '{descriptor.Key}' hat keine Spalten.");

        // In PrimaryKey mode, at least one column must have IsIdentityPart set, because otherwise
        // a row cannot be addressed.
        if (descriptor.IdentityMode == ConfigRowIdentityMode.PrimaryKey
            && descriptor.Columns.All(column => !column.IsIdentityPart))
            throw new InvalidOperationException(
                $"Deskriptor '{descriptor.Key}' hat keine Schlüsselspalte.");

        // Any column whose caption contains "(ERP)" (an ordinal, case-sensitive match) must have a
        // LookupKey. For example, the caption "Besteuerungsart (ERP)" passes because its LookupKey
        // is "TaxationType".
        var erpWithoutLookup = descriptor.Columns.FirstOrDefault(column =>
            column.Caption.Contains("(ERP)", StringComparison.Ordinal) && column.LookupKey == null);
        if (erpWithoutLookup != null)
            throw new InvalidOperationException(
                $"Deskriptor '{descriptor.Key}': ERP-Spalte '{erpWithoutLookup.ColumnName}' ohne Auswahlquelle.");
    }
}
