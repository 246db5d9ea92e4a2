/*
 * Builds one SmlProductAssignmentContainer per article, holding the product's Shopify ID and the
 * Shopify IDs of its assigned values. The rows are read straight from the SmlProductAssignment
 * view for the change's primary key, not through the base provider. If any row lacks the product
 * ID or a value ID, the missing values are queued as SmlValue child change requests and the
 * article is held NotReady. With no rows at all, a create change yields a container with an empty
 * value list for the product looked up from the key. Only create and update changes produce a
 * transfer object.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider
{
    /// <summary>
    /// Data provider for SmlProductAssignment with upward cascade — the dependency capstone (METAFIELD-06).
    ///
    /// A product/value assignment can only be realized once its product PLUS every value it references
    /// are already valid in Shopify. Before provisioning, the rows must be seen intact — this provider
    /// detects the missing side(s), queues the missing values via child change requests + queue
    /// cleanup, and returns NotReady naming the missing model. Cases:
    ///   (a) product GID missing            -> NotReady on Product;
    ///   (b) any value GID missing          -> NotReady on SmlValue;
    ///   (c) no assignment rows remain      -> build an assignment container with no values for the
    ///       product resolved through the "Zuordnung" reference.
    /// </summary>
    internal class SmlProductAssignmentDataProvider : BaseModelDataProvider<SmlProductAssignment>
    {
        private const string Name = "SmlProductAssignment";
        private const string ProductModelName = "Product";
        private const string ValueModelName = "SmlValue";
        private const bool EnableUpwardCascade = true;

        private readonly IChangeRequestContext _changeRequestContext;

        public SmlProductAssignmentDataProvider(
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
        /// 730 is the highest of the three SML priorities, after SmlCharacteristic at 710 and
        /// SmlValue at 720.
        /// </summary>
        public override short Priority => 730;

        public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
        {
            return Task.FromResult(model.ClassName.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        public override async Task<ModelProvisionResult> ProvideModelsAsync(
            IChangeDetectionOperation operation,
            SynchronizedModel model,
            short shopId)
        {
            // The change's primary key identifies the article. It is used both to read the
            // assignment rows and to look up the operation type.
            var articleKey = operation.PrimaryKey;

            // This is called before GetModelsAsync so that the SmlProductAssignment view is in
            // place for the read.
            await ViewContext.EnsureViewExistsAsync(Name);
            var rows = await ViewDataContext.GetModelsAsync<SmlProductAssignment>(shopId, articleKey);

            // A null or empty row set goes to BuildClearAsync instead of building a container from
            // rows.
            if (rows is null || rows.Length == 0)
            {
                return await BuildClearAsync(operation, model, shopId, articleKey);
            }

            // One row with a blank ID blocks the whole article, because every row feeds the same
            // container.
            var productMissing = rows.Any(x => string.IsNullOrWhiteSpace(x.ProductId));
            var hasMissingValue = rows.Any(x => string.IsNullOrWhiteSpace(x.ValueId));

            if (productMissing || hasMissingValue)
            {
                await CascadeMissingValuesAsync(rows, shopId);
                // When both IDs are missing the result names Product, although only SmlValue keys
                // were queued by the call above.
                return ModelProvisionResult.NotReady(productMissing ? ProductModelName : ValueModelName);
            }

            // The operation type is only looked up after the readiness checks, so a NotReady
            // article never reaches this call.
            var operationType = await GetOperationTypeAsync(shopId, model.ClassName, articleKey);

            // Any type other than create or update gives an Empty result instead of a transfer
            // object.
            if (!SupportedOperationTypes.Contains(operationType))
            {
                return ModelProvisionResult.Empty();
            }

            // Article number, Mandant, shop and product ID come from the first row only; later
            // rows are not compared against it.
            var first = rows[0];
            // ValueGids are ordered by SortOrder and then de-duplicated. For example, rows with
            // SortOrder 2, 1, 3 and ValueId "b", "a", "b" sort to "a", "b", "b", and the result
            // holds "a" and "b".
            var container = new SmlProductAssignmentContainer
            {
                ArticleNumber = first.ArticleNumber,
                Mandant = first.Mandant,
                ShopId = ((ShopifyBaseModel)first).ShopId,
                ProductId = first.ProductId,
                ValueGids = rows
                    .OrderBy(x => x.SortOrder)
                    .Select(x => x.ValueId)
                    .Distinct()
                    .ToArray(),
            };

            // Ready carries one transfer object for the whole article, keyed by the change's
            // primary key, not one per row.
            return ModelProvisionResult.Ready(new List<IShopifyTransferObject>
            {
                new ShopifyTransferObject
                {
                    OperationType = operationType,
                    ErpPrimaryKey = operation.PrimaryKey,
                    ModelName = Name,
                    Model = container,
                    ShopId = shopId,
                },
            });
        }

        /// <summary>
        /// Each key is built from the row's CharacteristicId, ValueKey and Mandant, and keys with
        /// matching string forms are queued once. CleanupQueueAsync runs once after all SmlValue
        /// requests, even when no row qualified.
        /// </summary>
        private async Task CascadeMissingValuesAsync(SmlProductAssignment[] rows, short shopId)
        {
            // Only rows with a missing value GID but a known value key are cascaded.
            var valueKeys = rows
                .Where(x => string.IsNullOrWhiteSpace(x.ValueId) && !string.IsNullOrWhiteSpace(x.ValueKey))
                .Select(x => new ErpPrimaryKey
                {
                    ["MerkmalID"] = x.CharacteristicId,
                    ["Auspraegung"] = x.ValueKey,
                    ["Mandant"] = x.Mandant,
                })
                .DistinctBy(k => k.ToString())
                .ToArray();

            foreach (var valueKey in valueKeys)
            {
                await _changeRequestContext.CreateChildChangeRequestAsync(shopId, ValueModelName, valueKey);
            }

            await _changeRequestContext.CleanupQueueAsync(ValueModelName);
        }

        /// <summary>
        /// No assignment rows remain (e.g. the last handle was cleared). For a create operation,
        /// emit a container without values for the product referenced by "Zuordnung".
        /// </summary>
        private async Task<ModelProvisionResult> BuildClearAsync(
            IChangeDetectionOperation operation,
            SynchronizedModel model,
            short shopId,
            ErpPrimaryKey articleKey)
        {
            // Only a create change is handled here. An update or any other type with no rows
            // returns Empty.
            var operationType = await GetOperationTypeAsync(shopId, model.ClassName, articleKey);

            if (operationType != CrudOperationType.Create)
            {
                return ModelProvisionResult.Empty();
            }

            // The bool results of both lookups are not used; the check below turns a blank article
            // number or a null Mandant into Empty.
            articleKey.TryGetValue("Zuordnung", out var articleNumberObj);
            articleKey.TryGetValue("Mandant", out var mandantValue);
            // Calling ToString on the stored value lets a numeric article number work too, e.g.
            // 1001 becomes "1001".
            var articleNumber = articleNumberObj?.ToString();

            if (string.IsNullOrWhiteSpace(articleNumber) || mandantValue is null)
            {
                return ModelProvisionResult.Empty();
            }

            // Look up the product's Shopify ID by article number.
            ErpPrimaryKey productLookupKey = new()
            {
                ["Artikelnummer"] = articleNumber,
                ["AuspraegungId"] = 0,
                ["Mandant"] = mandantValue,
            };

            // The lookup key holds the article number, AuspraegungId 0 and the Mandant from the
            // change key. If no Shopify ID is stored for it, the article yields Empty rather than
            // a container.
            var productGid = await PrimaryKeyManager.GetShopifyIdAsync(shopId, ProductModelName, productLookupKey);

            if (string.IsNullOrWhiteSpace(productGid))
            {
                return ModelProvisionResult.Empty();
            }

            // Mandant goes through Convert.ToInt32, so a stored "1" becomes 1, while a non-numeric
            // string throws a FormatException.
            var container = new SmlProductAssignmentContainer
            {
                ArticleNumber = articleNumber,
                Mandant = Convert.ToInt32(mandantValue),
                ShopId = shopId,
                ProductId = productGid,
                ValueGids = Array.Empty<string>(),
            };

            return ModelProvisionResult.Ready(new List<IShopifyTransferObject>
            {
                new ShopifyTransferObject
                {
                    // Create is fixed here because it is the only type that passes the check at
                    // the top of this method.
                    OperationType = CrudOperationType.Create,
                    ErpPrimaryKey = operation.PrimaryKey,
                    ModelName = Name,
                    Model = container,
                    ShopId = shopId,
                },
            });
        }
    }
}
