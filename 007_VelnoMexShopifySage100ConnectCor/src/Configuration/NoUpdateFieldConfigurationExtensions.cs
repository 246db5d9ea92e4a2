using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration
{
    /// <summary>
    /// Extension methods for <see cref="INoUpdateFieldConfiguration"/>.
    /// </summary>
    public static class NoUpdateFieldConfigurationExtensions
    {
        /// <summary>
        /// Determines whether a field should be omitted from an update operation
        /// based on the configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="modelName">The model name.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="operationType">The operation type being performed.</param>
        /// <returns>true if the field should be omitted; otherwise, false.</returns>
        public static bool IsOmittedOnUpdate(
            this INoUpdateFieldConfiguration configuration,
            string modelName,
            string propertyName,
            CrudOperationType operationType)
        {
            if (operationType != CrudOperationType.Update)
            {
                return false;
            }

            var omittableFields = configuration.GetOmittableFields(modelName);

            return omittableFields.Contains(propertyName);
        }
    }
}
