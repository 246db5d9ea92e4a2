namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Product;

using System;
using System.Collections.Generic;
using Data.Context.Sdk.Const;

/// <summary>
/// Proposes storage-unit mappings for the ERP values of one model dimension,
/// with a machine guess per value. Values the configuration already names are
/// dropped — the configured table wins key-by-key.
/// </summary>
public static class UnitPriceMeasurementMappingDiscovery
{
    /// <summary>
    /// Builds values → guesses for the ERP values the configuration does not
    /// yet name; the guess is empty where no canonical unit can be read off.
    /// </summary>
    /// <param name="erpValues">The distinct values read from the ERP article.</param>
    /// <param name="configuredValues">The values the configured table already names.</param>
    public static IReadOnlyDictionary<string, string> Propose(
        IEnumerable<string> erpValues,
        IEnumerable<string> configuredValues)
    {
        var configured = new HashSet<string>(configuredValues, StringComparer.OrdinalIgnoreCase);
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in erpValues)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }
            var trimmed = value.Trim();
            if (configured.Contains(trimmed) || result.ContainsKey(trimmed))
            {
                continue;
            }
            result[trimmed] = ShopifyMeasuredUnits.Canonical(trimmed) ?? "";
        }
        return result;
    }
}
