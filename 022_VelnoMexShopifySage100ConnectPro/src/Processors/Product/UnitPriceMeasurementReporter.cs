/*
 * Logs what a UnitPriceMeasurementResolver collected while resolving variants: selling units with
 * no mapping row, mapped units outside Shopify's unit enum, and price units other than 1. Each set
 * gets its own message, and an empty set logs nothing.
 */
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;

/// <summary>
/// Reporting followup of <see cref="UnitPriceMeasurementResolver"/> for the push-pass processing
/// context.
/// </summary>
internal static class UnitPriceMeasurementReporter
{
    /// <summary>
    /// Only reads the resolver's sets, so call it after the pass's Resolve calls; before any call
    /// every set is empty and nothing is logged.
    /// </summary>
    internal static void Report(ILogger logger, UnitPriceMeasurementResolver resolver)
    {
        // HashSet order is unspecified, so values are sorted to give the same text for the same
        // set.
        if (resolver.UnmappedValues.Count > 0)
            logger.LogWarning(
                "No Shopify unit mapping for {Count} base price unit(s): {Values}. The base price of the affected variants is not transferred; add the value(s) to SC_Config_UnitPriceMeasurementMapping (administration UI: 'Grundpreiseinheit (Shopify-Zuordnung)') to include them.",
                resolver.UnmappedValues.Count,
                string.Join(", ", resolver.UnmappedValues.Order()));

        // Logged at error level, unlike the unmapped warning above.
        if (resolver.UnusableUnits.Count > 0)
            logger.LogError(
                "{Count} configured Shopify unit(s) are not members of Shopify's unit enum: {Values}. The base price of the affected variants was not transferred rather than failing their whole transfer. Correct the row(s) in SC_Config_UnitPriceMeasurementMapping (administration UI: 'Grundpreiseinheit (Shopify-Zuordnung)'), where the unit is a dropdown.",
                resolver.UnusableUnits.Count,
                string.Join(", ", resolver.UnusableUnits.Order()));

        // Integers sort numerically, so price units {10, 2} print as "2, 10".
        if (resolver.UnusablePriceUnits.Count > 0)
            logger.LogError(
                "{Count} article(s) carry a price unit (KHKArtikel.PreiseinheitVK) other than 1: {Values}. The base price calculation assumes the price refers to a single unit, so no base price was transferred for them rather than a wrong one. Check the affected articles in Sage.",
                resolver.UnusablePriceUnits.Count,
                string.Join(", ", resolver.UnusablePriceUnits.Order()));
    }
}
