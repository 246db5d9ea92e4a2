/*
 * Supplies SmlValue models for create and update changes, and holds the batch while any value
 * lacks its characteristic reference. The base provider loads the models first. Values with a
 * blank CharacteristicRefId are then collected, and their CharacteristicId and Mandant become
 * SmlCharacteristic keys. One child change request is queued per distinct key and the
 * SmlCharacteristic queue is cleaned up. The result is then NotReady naming SmlCharacteristic.
 * Otherwise the base result passes through unchanged.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider
{
    /// <summary>
    /// Data provider for SmlValue with an upward dependency cascade (METAFIELD-06).
    ///
    /// A value cannot be provisioned until its characteristic is valid in Shopify. If a provided
    /// value has no target characteristic GID (CharacteristicRefId empty), this provider queues the
    /// referenced characteristic as a child change request via IChangeRequestContext — Priority 710
    /// drains it first — and holds the batch (NotReady) until that characteristic is provisioned.
    /// </summary>
    internal class SmlValueDataProvider : BaseModelDataProvider<SmlValue>
    {
        private const string Name = "SmlValue";
        private const string CharacteristicModelName = "SmlCharacteristic";
        private const bool EnableUpwardCascade = true;

        private readonly IChangeRequestContext _changeRequestContext;

        public SmlValueDataProvider(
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
        /// 720 places values between characteristics at 710 and product assignments at 730.
        /// </summary>
        public override short Priority => 720;

        public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
        {
            // The class name is matched ignoring case, so "SmlValue" in any casing is handled
            // here.
            return Task.FromResult(model.ClassName.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        public override async Task<ModelProvisionResult> ProvideModelsAsync(
            IChangeDetectionOperation operation,
            SynchronizedModel model,
            short shopId)
        {
            var baseResult = await base.ProvideModelsAsync(operation, model, shopId);

            // Results that are not Ready are returned as they are; the reference check only looks
            // at a Ready batch.
            if (baseResult.Status != ModelProvisionStatus.Ready)
            {
                return baseResult;
            }

            // Only SmlValue models are checked. A CharacteristicRefId that is null, empty or
            // whitespace marks a value as gated.
            var gatedValues = baseResult.Objects
                .Select(x => x.Model)
                .OfType<SmlValue>()
                .Where(v => string.IsNullOrWhiteSpace(v.CharacteristicRefId))
                .ToArray();

            if (gatedValues.Length == 0)
            {
                return baseResult;
            }

            await CascadeMissingCharacteristicsAsync(gatedValues, shopId);

            // The whole batch waits, including values whose reference is already filled in.
            return ModelProvisionResult.NotReady(CharacteristicModelName);
        }

        private async Task CascadeMissingCharacteristicsAsync(SmlValue[] gatedValues, short shopId)
        {
            // Unlike the category cascade, no value is skipped for a blank CharacteristicId, so
            // every gated value yields a key. Two values of characteristic 5 in Mandant 1 produce
            // one request, because their key strings match.
            var characteristicKeys = gatedValues
                .Select(v => new ErpPrimaryKey
                {
                    ["MerkmalID"] = v.CharacteristicId,
                    ["Mandant"] = v.Mandant,
                })
                .DistinctBy(k => k.ToString())
                .ToArray();

            foreach (var characteristicKey in characteristicKeys)
            {
                await _changeRequestContext.CreateChildChangeRequestAsync(
                    shopId,
                    CharacteristicModelName,
                    characteristicKey);
            }

            // Cleanup runs once, after the child requests for all keys have been created.
            await _changeRequestContext.CleanupQueueAsync(CharacteristicModelName);
        }
    }
}
