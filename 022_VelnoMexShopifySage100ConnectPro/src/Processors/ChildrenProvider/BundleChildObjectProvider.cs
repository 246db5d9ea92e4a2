/*
 * Queues Bundle change requests when Product records change. For each Product mapping, the product
 * context returns the keys of bundle heads that use that product as a component in the mapping's
 * shop. A child change request is created for each head key. The Bundle queue is cleaned up
 * afterwards.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider
{
    public class BundleChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IProductContext productContext
    ) : BaseChildObjectProvider(viewContext, changeRequestContext, configurationDataProvider)
    {
        private readonly IProductContext _productContext = productContext;

        public override string ModelName => "Bundle";
        /// <summary>
        /// Builds a new case-insensitive set on each access.
        /// </summary>
        public override HashSet<string> ParentModelNames => new(["Product"], StringComparer.OrdinalIgnoreCase);

        public override ValueTask<bool> CanProvideChildrenAsync(
            string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
            => ValueTask.FromResult(parentModelName.Equals("Product", StringComparison.OrdinalIgnoreCase));

        public override async Task<bool> CreateChildrenAsync(
            string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
        {
            var relevantMappings = GetRelevantMappings(modelKeyMappings);
            if (relevantMappings.IsNullOrEmpty()) return true;
            // A missing Bundle model throws here, while ImageFileChildObjectProvider treats the
            // same case as success.
            var synchronizedModel = ConfigurationDataProvider.GetModel(ModelName);
            if (synchronizedModel == null) throw new InvalidOperationException($"No model found for '{ModelName}'!");

            var result = true;

            foreach (var mapping in relevantMappings)
            {
                // The lookup is scoped to the mapping's shop, so the same component in another
                // shop may yield other heads.
                var headKeys = await _productContext.GetBundleHeadKeysForComponentAsync(mapping.ErpPrimaryKey, mapping.ShopId);
                if (!headKeys.IsNullOrEmpty())
                {
                    foreach (var headKey in headKeys)
                        result &= await ChangeRequestContext.CreateChildChangeRequestAsync(mapping.ShopId, synchronizedModel.ClassName, headKey);
                }
            }

            // Cleanup runs after all requests, even when some failed, but is skipped by the early
            // return when no Product mapping was given.
            await ChangeRequestContext.CleanupQueueAsync(ModelName);

            return result;
        }
    }
}
