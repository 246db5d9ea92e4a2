using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;

/// <summary>
/// Builds the variant <c>unitPriceMeasurement</c> (base price measurement) from the Sage article
/// selling unit (<c>KHKArtikel.Mengeneinheit</c>), the article's selling amount
/// (<c>KHKArtikel.Basismenge_VK</c>) and reference amount (<c>KHKArtikel.Vergleichsmenge</c>, nullable -
/// no reference amount set when NULL), mapped through <c>SC_Config_UnitPriceMeasurementMapping</c>. Both
/// amounts are quantities in the same unit, so multiplying them by the mapping factor puts them onto
/// the measured-unit scale.
/// </summary>
/// <remarks>
/// Shopify: <c>inventoryItem.measurement.unitPriceMeasurement</c> - measuredType/quantityUnit/referenceUnit
/// are required when the measurement is present, referenceValue is an Int (ROUND_HALF_UP, integral results
/// only, no sub-unit precision possible). Both must be positive, and when reference &lt; quantity the
/// displayed base price exceeds the product price - a catalogue setup inconsistency kept as configured.
///
/// Empty groups are omitted entirely: no selling unit, no selling amount, no mapping row in the account
/// (warned once per push pass by the pipeline), or a measured unit outside Shopify's unit enum. No
/// fallback, e.g. no defaulting to the selling unit when Vergleichsmenge is NULL in Sage, deliberate: a
/// wrong base price on the product page is a visible defect, a wrong country of origin analogously not
/// transmitted at all. Shopify accepts no reference amount that is <b>0</b>, so an article omits the
/// whole group whenever its quantity (selling amount × mapped unit factor) is not positive or its
/// rounded reference amount (Vergleichsmenge × factor, ROUND_HALF_UP) would leave less than 1.
///
/// <b>Unit compatibility:</b> a selling unit is only sent when its mapped unit is a member of Shopify's
/// <c>UnitPriceMeasurementMeasuredUnit</c> enum (<see cref="ShopifyMeasuredUnits"/> - Shopify's spellings
/// differ from Sage's German names). A row whose mapped unit is not a member is omitted and reported once
/// per push pass, so the variant is written without the measurement.
///
/// <b>Price unit (<c>KHKArtikel.PreiseinheitVK</c>):</b> the base price assumes the price refers to ONE
/// selling unit, which is only guaranteed while the article's price unit is 1; for a larger price unit
/// the base price would differ from the product price by exactly that unit factor. Hence the measurement
/// is omitted (error-level report, once per push pass) for any article whose price unit is not 1 instead
/// of risking a wrong number; fixing the price-unit convention at its ERP source is a business decision of
/// its own.
/// </remarks>
internal sealed class UnitPriceMeasurementResolver
{
    /// <summary>
    /// The only <c>PreiseinheitVK</c> value the pipeline can compute a base price for - see the class
    /// remarks ("Price unit"). Named rather than a bare <c>1</c> in the calculation code because it is a
    /// domain constant of the connector, not arithmetic.
    /// </summary>
    private const int SupportedPriceUnit = 1;

    private readonly IReadOnlyDictionary<string, UnitPriceMeasurementMapping> _mappingBySourceValue;
    private readonly HashSet<string> _unmappedValues = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<int> _unusablePriceUnits = new();
    private readonly HashSet<string> _unusableUnits = new(StringComparer.OrdinalIgnoreCase);

    public UnitPriceMeasurementResolver(IReadOnlyDictionary<string, UnitPriceMeasurementMapping> mappingBySourceValue)
    {
        _mappingBySourceValue = mappingBySourceValue;
    }

    /// <summary>
    /// Values of <c>KHKArtikel.PreiseinheitVK</c> other than <see cref="SupportedPriceUnit"/> seen
    /// during transfer - see the class remarks. Distinct; the pipeline reports them once per
    /// push pass with an error through <see cref="UnitPriceMeasurementReporter.Report(Microsoft.Extensions.Logging.ILogger, UnitPriceMeasurementResolver)"/>.
    /// Distinct values are collected rather than counted so the report can name what actually occurred
    /// instead of a bare count.
    /// </summary>
    public IReadOnlyCollection<int> UnusablePriceUnits => _unusablePriceUnits;

    /// <summary>
    /// Selling units seen during transfer that have NO row in the mapping table - the pipeline reports
    /// them a single time per push pass and omits the measurement group for the affected variants.
    /// </summary>
    public IReadOnlyCollection<string> UnmappedValues => _unmappedValues;

    /// <summary>
    /// Shopify measured units configured in the mapping table that are not on Shopify's unit enum
    /// - reported once per push pass; the measurement group is omitted for the affected variants (nothing
    /// else about the variant is forced).
    /// </summary>
    public IReadOnlyCollection<string> UnusableUnits => _unusableUnits;

    /// <summary>
    /// Resolves one article's selling unit and selling amount to the transmit input; null when any
    /// component is missing or unmapped (see class remarks). <paramref name="quantityValue"/> is read from
    /// Sage as <c>KHKArtikel.Basismenge_VK</c> and <paramref name="referenceValue"/> from
    /// <c>KHKArtikel.Vergleichsmenge</c>; both are scaled by the mapping factor onto
    /// <c>UnitPriceMeasurement.quantityValue</c> and <c>UnitPriceMeasurement.referenceValue</c>.
    /// </summary>
    /// <param name="priceUnit">
    /// <c>KHKArtikel.PreiseinheitVK</c>, read per push unconditional. Only <see cref="SupportedPriceUnit"/> is
    /// used in the base price calculation - see the class remarks ("Price unit"); any other value makes the
    /// push skip these articles. Every value other than <see cref="SupportedPriceUnit"/> is recorded in
    /// <see cref="UnusablePriceUnits"/> for the once-per-push-pass report, before the mapping is evaluated.
    /// </param>
    public UnitPriceMeasurementInput Resolve(string unit, decimal? quantityValue, decimal? referenceValue, int priceUnit)
    {
        if (string.IsNullOrWhiteSpace(unit))
            return null;

        if (priceUnit != SupportedPriceUnit)
        {
            _unusablePriceUnits.Add(priceUnit);
            return null;
        }

        var source = unit.Trim();
        if (!_mappingBySourceValue.TryGetValue(source, out var mapping))
        {
            _unmappedValues.Add(source);
            return null;
        }

        var measuredUnit = ShopifyMeasuredUnits.Canonical(mapping.MeasuredUnit);
        if (measuredUnit is null)
        {
            _unusableUnits.Add(mapping.MeasuredUnit);
            return null;
        }

        // No quantity → main product price shown unchanged in Shopify (per the documentation) - group
        // omitted instead of sending a nonsense value. NULL reference amount (Vergleichsmenge) → no
        // reference amount set - group omitted as well (class remarks: "No fallback, e.g. no defaulting
        // to the selling unit ...").
        if (!quantityValue.HasValue || quantityValue.Value <= 0)
            return null;

        var scaledQuantity = quantityValue.Value * mapping.Factor;
        if (scaledQuantity <= 0)
            return null;

        // ROUND_HALF_UP on non-negative input == MidpointRounding.AwayFromZero. Shopify rejects reference
        // amounts of 0 - rounding 0.65 × 0.001 m³ to 0 must not reach the payload as "referenceValue: 0".
        var scaledReference = Math.Round(referenceValue.GetValueOrDefault() * mapping.Factor, MidpointRounding.AwayFromZero);
        if (scaledReference < 1)
            return null;

        return new UnitPriceMeasurementInput(
            (double)scaledQuantity,
            QuantityUnit: measuredUnit,
            (int)scaledReference,
            ReferenceUnit: measuredUnit);
    }
}
