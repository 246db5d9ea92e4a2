/*
 * Settable container for loaded configuration: synchronized models, their relations as a two-level
 * string dictionary, source table names, source mappings and shop object approval mappings.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration
{
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

    public interface IConfigurationData
    {
        List<SynchronizedModel> SynchronizedModels { get; set; }

        IDictionary<string, IDictionary<string, string>> SynchronizedModelsRelations { get; set; }

        string[] SourceTables { get; set; }

        SourceMapping[] SourceMappings { get; set; }

        Model.IShopObjectApprovalMapping[] ShopObjectApprovalMappings { get; set; }
    }
}
