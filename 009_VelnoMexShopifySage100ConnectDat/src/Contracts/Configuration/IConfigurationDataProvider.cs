/*
 * Supplies the configuration data set and resolves a synchronized model by name as root, direct,
 * found or external related root model; the provider is also an IRunOnInit.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration
{
    using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

    public interface IConfigurationDataProvider : IRunOnInit
    {
        IConfigurationData ProvideConfigurationData();

        SynchronizedModel GetRootModel(string modelName);

        SynchronizedModel GetModel(string modelName);

        SynchronizedModel FindModel(string modelName);

        SynchronizedModel GetExternalRelatedRootModel(string modelName);
    }
}
