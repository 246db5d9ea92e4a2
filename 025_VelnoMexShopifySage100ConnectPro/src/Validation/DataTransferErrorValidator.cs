/*
 * Checks a data transfer error the same way: it is valid only if its model name matches a
 * synchronized model's class name from the configuration, ignoring case. Otherwise an error is
 * logged and false is returned.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Validation;

internal class DataTransferErrorValidator : IDataTransferErrorValidator
{
    private readonly Lazy<IConfigurationData> _configurationData;
    private readonly ILogger<DataTransferErrorValidator> _logger;
    public Task<bool> ValidateAsync(DataTransferError dataTransferError)
    {
        if (_configurationData.Value.SynchronizedModels.Exists(x => x.ClassName.Equals(dataTransferError.ModelName, StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(true);
        }
        // This line is reached only when no configured model matches. The check runs
        // synchronously, so both outcomes are wrapped with Task.FromResult.
        _logger.LogError("Model {modelName} is not known to mankind!", dataTransferError.ModelName);
        return Task.FromResult(false);
    }

    public DataTransferErrorValidator(Lazy<IConfigurationData> configurationData, ILogger<DataTransferErrorValidator> logger)
    {
        _configurationData = configurationData;
        _logger = logger;
    }
}
