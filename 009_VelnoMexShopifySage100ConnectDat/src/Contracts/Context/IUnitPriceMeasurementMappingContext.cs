using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IUnitPriceMeasurementMappingContext
{
    /// <summary>
    /// Mappings keyed by their source value.
    /// </summary>
    Task<IReadOnlyDictionary<string, UnitPriceMeasurementMapping>> GetMappingsAsync();

    /// <summary>
    /// Distinct source values of the configured unit field.
    /// </summary>
    Task<IReadOnlyCollection<string>> GetConfiguredSourceValuesAsync();

    /// <summary>
    /// Distinct ERP variation unit values.
    /// </summary>
    Task<IReadOnlyCollection<string>> GetErpSourceValuesAsync();

    /// <summary>
    /// Adds the given source-value → unit measurement mappings. Returns the number added.
    /// </summary>
    Task<int> AddMissingMappingsAsync(IReadOnlyDictionary<string, string> unitBySourceValue);
}
