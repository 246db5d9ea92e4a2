/*
 * Supplies SmlCharacteristic models for create and update changes, and holds them back while any
 * of them lacks a category ID. The base provider loads the models first. Characteristics with a
 * blank CategoryId are then collected, and their CategoryKlasse and Mandant become SmlCategory
 * keys. One child change request is queued for each distinct key through the shared change request
 * context, and the SmlCategory queue is cleaned up. The result is then NotReady naming
 * SmlCategory.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider
{
    /// <summary>
    /// Data provider for SmlCharacteristic with an upward cascade (METAFIELD-06).
    ///
    /// A characteristic is only meaningful together with its parent category — without the
    /// category metafield definition the shop rejects the characteristic's metafield writes.
    /// If a provided characteristic has no target category GID (CategoryId empty), this provider
    /// queues each referenced category as a child change request via IChangeRequestContext
    /// and holds the batch (NotReady) until that category is provisioned.
    /// </summary>
    internal class SmlCharacteristicDataProvider : BaseModelDataProvider<SmlCharacteristic>
    {
        private const string Name = "SmlCharacteristic";
        private const string CategoryModelName = "SmlCategory";
        private const bool EnableUpwardCascade = true;

        private readonly IChangeRequestContext _changeRequestContext;

        public SmlCharacteristicDataProvider(
            IViewContext viewContext,
            IViewDataContext viewDataContext,
            IPrimaryKeyManager primaryKeyManager,
            IChangeRequestContext changeRequestContext)
            : base(viewContext, null, viewDataContext, primaryKeyManager)
        {
            _changeRequestContext = changeRequestContext;
        }

        protected override CrudOperationType[] SupportedOperationTypes => new[]
        {
            CrudOperationType.Create,
            CrudOperationType.Update,
        };

        /// <summary>
        /// 710 is below the 720 of SmlValueDataProvider and the 730 of
        /// SmlProductAssignmentDataProvider, following the chain characteristic, value, assignment.
        /// </summary>
        public override short Priority => 710;

        /// <summary>
        /// The class name is compared with "SmlCharacteristic" ignoring case, so
        /// "smlcharacteristic" is accepted as well.
        /// </summary>
        public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
        {
            return Task.FromResult(model.ClassName.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        public override async Task<ModelProvisionResult> ProvideModelsAsync(
            IChangeDetectionOperation operation,
            SynchronizedModel model,
            short shopId)
        {
            var baseResult = await base.ProvideModelsAsync(operation, model, shopId);

            // Any status other than Ready is passed on unchanged, so the category check only looks
            // at a Ready batch.
            if (baseResult.Status != ModelProvisionStatus.Ready)
            {
                return baseResult;
            }

            // A characteristic is gated when CategoryId is null, empty or whitespace. OfType skips
            // models of any other type in the result.
            var gatedCharacteristics = baseResult.Objects
                .Select(x => x.Model)
                .OfType<SmlCharacteristic>()
                .Where(c => string.IsNullOrWhiteSpace(c.CategoryId))
                .ToArray();

            if (gatedCharacteristics.Length == 0)
            {
                return baseResult;
            }

            // One gated characteristic is enough to hold back the whole batch, including
            // characteristics whose category ID is already set.
            await CascadeMissingCategoriesAsync(gatedCharacteristics, shopId);

            return ModelProvisionResult.NotReady(CategoryModelName);
        }

        private async Task CascadeMissingCategoriesAsync(SmlCharacteristic[] gatedCharacteristics, short shopId)
        {
            // Characteristics with a blank CategoryKlasse give no key. If every gated one lacks
            // it, nothing is queued, but cleanup still runs and NotReady is still returned. Keys
            // with matching string forms are kept once: three characteristics in class "A" of
            // Mandant 1 queue one request.
            var categoryKeys = gatedCharacteristics
                .Where(c => !string.IsNullOrWhiteSpace(c.CategoryKlasse))
                .Select(c => new ErpPrimaryKey
                {
                    ["Klasse"] = c.CategoryKlasse,
                    ["Mandant"] = c.Mandant,
                })
                .DistinctBy(k => k.ToString())
                .ToArray();

            foreach (var categoryKey in categoryKeys)
            {
                await _changeRequestContext.CreateChildChangeRequestAsync(shopId, CategoryModelName, categoryKey);
            }

            // Cleanup runs once, after the child requests for all keys have been created.
            await _changeRequestContext.CleanupQueueAsync(CategoryModelName);
        }
    }
}
