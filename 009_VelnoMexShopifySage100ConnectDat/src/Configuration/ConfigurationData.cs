/*
 * Holds configuration collections: synchronized models, their relations as string-keyed
 * dictionaries of string pairs, source tables, source mappings and shop object approval mappings.
 * Each property starts as an empty collection rather than null, so it can be enumerated before
 * anything is assigned.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration
{
    public class ConfigurationData : IConfigurationData
    {
        public List<SynchronizedModel> SynchronizedModels { get; set; } = new();

        public IDictionary<string, IDictionary<string, string>> SynchronizedModelsRelations { get; set; } =
            new Dictionary<string, IDictionary<string, string>>();

        public string[] SourceTables { get; set; } = [];

        public SourceMapping[] SourceMappings { get; set; } = [];

        public IShopObjectApprovalMapping[] ShopObjectApprovalMappings { get; set; } = [];
    }
}
