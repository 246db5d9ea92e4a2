/*
 * Resolves a provider from a text spec such as "Name:a:b". ExtractParameters splits the spec into
 * an identifier and parameters. LoadProviderAsync then finds a registered provider whose
 * Identifier matches, clones it and initializes the copy. A failed lookup, a wrong type or an
 * initialization error is logged and returns default(T) rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Provider;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Helpers
{
    public class ProviderHelper
    {

        private readonly ILogger<ProviderHelper> _logger;
        private readonly Lazy<IEnumerable<IProvider>> _providers;

        public const string ParameterSeparator = ":";

        public async Task<T> LoadProviderAsync<T>(IObjectProperty property, string providerData)
             where T : IProvider
        {
            // An empty spec means no provider is configured, so nothing is looked up or logged.
            if (providerData == string.Empty)
            {
                return default(T);
            }
            string providerName;
            string[] parameters;

            int providerParameterCount = ExtractParameters(providerData, out providerName, out parameters);

            // The name may omit the "Provider" suffix: "Price" matches an Identifier of either
            // "Price" or "PriceProvider".
            var provider = _providers.Value.FirstOrDefault(x => x.Identifier == providerName || x.Identifier == providerName + "Provider");
            if (provider == null)
            {
                _logger.LogError($"Cannot find provider {providerName}");
                return default(T);
            }

            if (!(provider is T))
            {
                _logger.LogError($"Provider {providerName} doesn't implement {typeof(T).Name}-interface");
                return default(T);
            }

            try
            {
                // Initializing a clone keeps the shared registered instance unconfigured for later
                // callers.
                T instance = (T)provider.Clone();

                // Explicit parameters take precedence; without them the provider configures itself
                // from the property.
                if (providerParameterCount > 0)
                {
                    instance.Initialize(parameters ?? Array.Empty<string>());
                }
                else
                {
                    await instance.InitializeAsync(property);
                }
                return instance;
            }
            catch (ArgumentException e)
            {
                _logger.LogError($"Invalid parameters for {providerName}: {e}");
            }
            catch (Exception e)
            {
                _logger.LogError($"Invalid parameters for {providerName}: {e}");
            }
            return default(T);
        }

        public int ExtractParameters(string input, out string identifier, out string[] parameters)
        {
            identifier = input;
            parameters = null;
            string[] splittedFieldValueProvider = input.Split(new string[] { ParameterSeparator }, StringSplitOptions.None);
            // With no separator, the whole input is the identifier, parameters stays null and the
            // count is 0.
            if (splittedFieldValueProvider.Length <= 1)
            {
                return parameters?.Length ?? 0; // No additional data given
            }

            // Example: "Tax:US:CA" gives identifier "Tax", parameters ["US","CA"] and returns 2;
            // "Tax:" gives one empty parameter.
            identifier = splittedFieldValueProvider[0];
            parameters = new string[splittedFieldValueProvider.Length - 1];
            for (int i = 1; i < splittedFieldValueProvider.Length; i++)
            {
                parameters[i - 1] = splittedFieldValueProvider[i];
            }
            return parameters.Length;
        }
    }
}
