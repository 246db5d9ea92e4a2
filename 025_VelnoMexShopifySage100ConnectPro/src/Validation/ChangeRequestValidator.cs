/*
 * Accepts a change request only when its model name matches the class name of a synchronized model
 * from the configuration, ignoring case, and logs an error otherwise.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Validation;

internal class ChangeRequestValidator : IChangeRequestValidator
{
    private readonly ILogger<ChangeRequestValidator> _logger;
    private readonly Lazy<IConfigurationData> _configurationData;

    public ChangeRequestValidator(ILogger<ChangeRequestValidator> logger, Lazy<IConfigurationData> configurationData)
    {
        _configurationData = configurationData;
        _logger = logger;
    }
    public Task<bool> ValidateAsync(IConnectivityChangeRequest changeRequest)
    {
        // The comparison is ordinal and ignores case, so a request for 'article' passes when a
        // model 'Article' is configured. The Lazy resolves the configuration here, on first use.
        if (!_configurationData.Value.SynchronizedModels.Exists(m => m.ClassName.Equals(changeRequest.ModelName, StringComparison.OrdinalIgnoreCase)))
        {
            _logger.LogError("The Model '{modelName}' is not known to mankind!", changeRequest.ModelName);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }
}
