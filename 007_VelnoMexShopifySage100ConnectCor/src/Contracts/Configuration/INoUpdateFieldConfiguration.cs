namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration
{
    /// <summary>
    /// Provides configuration for fields that should not be updated during Update operations.
    /// This is useful for fields that require special SDK calls to update.
    /// </summary>
    public interface INoUpdateFieldConfiguration
    {
        /// <summary>
        /// Gets the set of property names that should be omitted during Update operations
        /// for the specified model.
        /// </summary>
        /// <param name="modelName">The name of the model (case-insensitive).</param>
        /// <returns>A set of property names to omit during Update operations.</returns>
        IReadOnlySet<string> GetOmittableFields(string modelName);
    }
}
