/*
 * Base for providers that queue change requests for a dependent child model once parent records
 * have been synchronized. CanProvideChildrenAsync checks the parent model name against
 * ParentModelNames. CreateChildrenAsync then keeps only the key mappings whose ModelName is in
 * that set. It resolves the child model's view and its configured synchronized model, and asks the
 * change request context to queue children for each parent ERP key. By default no extra key
 * mappings are supplied. CreateModelKeyMapping is a helper that derived classes can use to build
 * new mappings.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider
{
    public abstract class BaseChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider
    ) : IChildObjectProvider
    {
        public abstract string ModelName { get; }
        /// <summary>
        /// Parent model names this provider reacts to; matching uses whatever comparer the derived
        /// class gives the set.
        /// </summary>
        public abstract HashSet<string> ParentModelNames { get; }
        protected IViewContext ViewContext => viewContext;
        protected IChangeRequestContext ChangeRequestContext => changeRequestContext;
        protected IConfigurationDataProvider ConfigurationDataProvider => configurationDataProvider;

        public virtual short Priority => 1;

        public virtual ValueTask<bool> CanProvideChildrenAsync(
            string parentModelName, CrudOperationType operationType,
            IModelKeyMapping[] modelKeyMappings)
        {
            // Only the parent model name decides; operationType and the mappings are ignored here.
            return ValueTask.FromResult(ParentModelNames.Contains(parentModelName));
        }

        public virtual Task<IModelKeyMapping[]?> ProvideAdditionalModelKeyMappingsAsync(
            string parentModelName, CrudOperationType operationType,
            IModelKeyMapping[] modelKeyMappings)
        {
            // Null means this provider adds no extra key mappings.
            return Task.FromResult<IModelKeyMapping[]?>(null);
        }

        public virtual async Task<bool> CreateChildrenAsync(
            string parentModelName, CrudOperationType operationType,
            IModelKeyMapping[] modelKeyMappings)
        {
            var relevantKeyMappings = GetRelevantMappings(modelKeyMappings);
            // When no mapping belongs to a listed parent model, the call succeeds without touching
            // the view or the configuration.
            if (relevantKeyMappings.IsNullOrEmpty()) return true;

            var view = await ViewContext.GetViewAsync(ModelName);
            // A missing view is treated as a configuration error and throws instead of returning
            // false.
            if (view == null) throw new InvalidOperationException($"View for model '{ModelName}' not found!");

            var settings = ConfigurationDataProvider.ProvideConfigurationData();
            // Class names are matched case-insensitively, and the first match wins if the
            // configuration lists one twice.
            var synchronizedModel = settings.SynchronizedModels
                .FirstOrDefault(x => x.ClassName.Equals(ModelName, StringComparison.OrdinalIgnoreCase));
            if (synchronizedModel == null) throw new InvalidOperationException($"SynchronizedModel for model {ModelName} not found!");

            var overallResult = true;
            // The non-short-circuiting &= still processes every mapping after a failure, so
            // results true, false, true give false overall.
            foreach (var mapping in relevantKeyMappings)
                overallResult &= await ChangeRequestContext.CreateChildrenChangeRequestsAsync(
                    synchronizedModel, mapping.ErpPrimaryKey, view.ViewName);

            return overallResult;
        }

        /// <summary>
        /// For mappings of models Product and Customer with ParentModelNames {Product}, only the
        /// Product mapping is kept.
        /// </summary>
        protected virtual IModelKeyMapping[] GetRelevantMappings(IModelKeyMapping[] modelKeyMappings)
            => modelKeyMappings.Where(x => ParentModelNames.Contains(x.ModelName)).ToArray();

        /// <summary>
        /// The Shopify key combines the shop id and the Shopify id, so the same Shopify id in two
        /// shops gives distinct keys.
        /// </summary>
        protected static IModelKeyMapping CreateModelKeyMapping(
            CrudOperationType operationType, string modelName,
            ErpPrimaryKey primaryKey, string shopifyId, short shopId)
        {
            var modelKeyMapping = new Data.Context.Sdk.Model.ModelKeyMapping
            {
                ShopifyPrimaryKey = new Core.Sdk.Model.ShopifyPrimaryKey(shopId, shopifyId),
                OperationType = operationType,
                ErpPrimaryKey = primaryKey,
                ModelName = modelName
            };
            return modelKeyMapping;
        }
    }
}
