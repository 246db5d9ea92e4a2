/*
 * Checks, against the given configuration data, whether the change detection setup is valid.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;

public interface IChangeDetectionSetupValidator
{
    Task<bool> IsSetupValidAsync(IConfigurationData configurationData);
}
