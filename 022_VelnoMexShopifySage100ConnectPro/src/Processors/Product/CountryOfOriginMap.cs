using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Processors.CountryCode;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;

/// <summary>
/// Converts a product's country of origin - a country NAME from the Sage countries data source
/// (<c>xsp_KHKLaender_GetAllLaender</c> column <c>Name</c>) or another free-form source value - into a
/// Shopify <c>CountryCode</c> for <c>variant.countryOfOriginCode</c>.
/// </summary>
/// <remarks>
/// Mapping configuration: table <c>SC_Config_CountryOfOriginMapping</c> maintained through the
/// administration UI (Ursprungsland (ISO-Zuordnung)) or the account-mapping maintenance API,
/// matched case-insensitively against the trimmed source value. A row's target is an ISO-3166-1
/// alpha-2 code, checked against <see cref="ShopifyCountryCodes"/> (Shopify's <c>CountryCode</c> enum).
/// Codes outside that enum are <b>EXCLUDED rather than forced</b> - forcing one would 422 the entire
/// product line of the bulk upload mutation and lose the variant. Those codes are tracked in
/// <see cref="RejectedCodes"/>.
/// The mapping is account (FK mandant) and data-source scoped - like the other configuration maps - and
/// is reloaded per push pass.
/// </remarks>
internal sealed class CountryOfOriginMap
{
    private readonly IReadOnlyDictionary<string, string> _codeBySourceValue;
    private readonly HashSet<string> _unmappedValues = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _rejectedCodes = new(StringComparer.OrdinalIgnoreCase);

    public CountryOfOriginMap(IReadOnlyDictionary<string, string> codeBySourceValue)
    {
        _codeBySourceValue = codeBySourceValue;
    }

    /// <summary>
    /// Country-of-origin values seen during transfer that have NO row in the mapping table - the
    /// pipeline reports them a single time per push pass and the field is omitted for the
    /// affected variants. Distinct; case preserved as first seen.
    /// </summary>
    public IReadOnlyCollection<string> UnmappedValues => _unmappedValues;

    /// <summary>
    /// Codes configured in the mapping table that are NOT on Shopify's <c>CountryCode</c> enum - the
    /// pipeline reports them once per push pass and the field is omitted for the affected
    /// variants (a wrong country on the product page / in Markets reads worse than none, which is why
    /// this does not force). Distinct; case preserved as first seen.
    /// </summary>
    public IReadOnlyCollection<string> RejectedCodes => _rejectedCodes;

    /// <summary>
    /// Resolves a source value to its mapped code; null when the value is blank or has no mapping row
    /// (recorded in <see cref="UnmappedValues"/>), or its code is not on Shopify's <c>CountryCode</c> enum
    /// (recorded in <see cref="RejectedCodes"/>).
    /// </summary>
    public string Resolve(string erpValue)
    {
        if (string.IsNullOrWhiteSpace(erpValue))
            return null;

        var key = erpValue.Trim();
        if (!_codeBySourceValue.TryGetValue(key, out var code))
        {
            _unmappedValues.Add(key);
            return null;
        }

        if (!ShopifyCountryCodes.IsSupported(code))
        {
            _rejectedCodes.Add(code.Trim());
            return null;
        }

        return code;
    }
}

/// <summary>
/// Reporting followup of <see cref="CountryOfOriginMap"/> for the push-pass processing context.
/// </summary>
internal static class CountryOfOriginReporter
{
    internal static void Report(ILogger logger, CountryOfOriginMap countryOfOrigin)
    {
        if (countryOfOrigin.UnmappedValues.Count > 0)
            logger.LogWarning(
                "No ISO country mapping for {Count} country-of-origin value(s): {Values}. The country of origin of the affected variants is not transferred; add the value(s) to SC_Config_CountryOfOriginMapping (administration UI: 'Ursprungsland (ISO-Zuordnung)') to include them.",
                countryOfOrigin.UnmappedValues.Count,
                string.Join(", ", countryOfOrigin.UnmappedValues.Order()));

        if (countryOfOrigin.RejectedCodes.Count > 0)
            logger.LogWarning(
                "{Count} configured country code(s) are not accepted by Shopify and were left out: {Codes}. The mapping exists but points at a code outside Shopify's country enum - correct the target code in SC_Config_CountryOfOriginMapping. Sending it would fail the whole product line of the bulk upload, so the field is dropped instead.",
                countryOfOrigin.RejectedCodes.Count,
                string.Join(", ", countryOfOrigin.RejectedCodes.Order()));
    }
}
