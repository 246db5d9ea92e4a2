/*
 * Builds the synchronisation configuration once, on initialisation, and serves model lookups from
 * it. The configuration is read from the object-operation, property, single-source-mapping,
 * shop-object-relation and approval-mapping contexts. InitAsync calls
 * ProvideConfigurationDataAsync, caches the result and logs a warning for each source table that
 * cannot trigger updates. The model lookups throw InvalidOperationException until that cache is
 * filled, so InitAsync must run first. Each model combines its own source tables and mappings with
 * those of its descendants from the model analyzer, gets external relations and operation flags,
 * and finally gets its root by walking the relation sets upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration
{
    /// <summary>
    /// The internal static helpers hold the grouping, validation and deduplication rules and use no
    /// injected context.
    /// </summary>
    public class ConfigurationDataProvider : IConfigurationDataProvider, IRunOnInit
    {
        /// <summary>
        /// Assigned to every model's RealTimeLimit and also used as the base value for the
        /// manual-insert processing priority.
        /// </summary>
        private const int RealTimeLimit = 10;
        /// <summary>
        /// These three descriptions are matched case-insensitively against
        /// IObjectOperation.Description to set a model's InsertOperation, UpdateOperation and
        /// DeleteOperation flags.
        /// </summary>
        private const string InsertOperationDescription = "Insert";
        private const string UpdateOperationDescription = "Update";
        private const string DeleteOperationDescription = "Delete";
        private readonly IModelAnalyzer _modelAnalyzer;
        private readonly IObjectPropertyContext _objectPropertyContext;
        private readonly IObjectOperationsContext _objectOperationsContext;
        private readonly IShopObjectRelationContext _shopObjectRelationContext;
        private readonly ISingleSourceMappingContext _singleSourceMappingContext;
        private readonly IShopObjectApprovalMappingContext _shopObjectApprovalMappingContext;
        private readonly ILogger<ConfigurationDataProvider> _logger;
        /// <summary>
        /// Null until InitAsync completes; afterwards it holds the one configuration that every
        /// lookup reads.
        /// </summary>
        private IConfigurationData _configurationData;

        public ConfigurationDataProvider(IModelAnalyzer modelAnalyzer, ILogger<ConfigurationDataProvider> logger,
            IObjectPropertyContext objectPropertyContext, IObjectOperationsContext objectOperationsContext,
            IShopObjectRelationContext shopObjectRelationContext, ISingleSourceMappingContext singleSourceMappingContext,
            IShopObjectApprovalMappingContext shopObjectApprovalMappingContext)
        {
            _shopObjectApprovalMappingContext = shopObjectApprovalMappingContext;
            _singleSourceMappingContext = singleSourceMappingContext;
            _shopObjectRelationContext = shopObjectRelationContext;
            _objectOperationsContext = objectOperationsContext;
            _objectPropertyContext = objectPropertyContext;
            _modelAnalyzer = modelAnalyzer;
            _logger = logger;
        }

        /// <summary>
        /// Returns the cache without checking it, so before InitAsync this yields null instead of
        /// throwing.
        /// </summary>
        public IConfigurationData ProvideConfigurationData()
        {
            return _configurationData;
        }

        /// <summary>
        /// Loads only on the first successful call; later calls return at once and keep the
        /// existing data.
        /// </summary>
        public async Task InitAsync(CancellationToken cancellationToken)
        {
            if (_configurationData is not null)
            {
                return;
            }

            // A join-key conflict found while loading surfaces here as InvalidOperationException,
            // and _configurationData stays null because the assignment never happens.
            _configurationData = await ProvideConfigurationDataAsync();

            // A source table whose mapped columns are all flagged NoUpdate reacts to inserts and
            // deletes only; changes to its columns are not detected at all. Logged so the setup
            // cannot go unnoticed.
            foreach (var message in DescribeSilentUpdateSources(_configurationData.SynchronizedModels))
            {
                _logger.LogWarning(message);
            }
        }

        /// <summary>
        /// For each model, groups CompleteSourceMappings by table name ignoring case and yields one
        /// message per table in which no mapping is update-relevant. Example: ar_customer.a and
        /// AR_Customer.b, both not relevant, form one group and give one message listing a, b.
        /// Adding one relevant mapping for that table removes the message. A model without mappings
        /// yields nothing.
        /// </summary>
        internal static string[] DescribeSilentUpdateSources(IEnumerable<SynchronizedModel> synchronizedModels)
        {
            return synchronizedModels.SelectMany(model =>
                model.CompleteSourceMappings
                    .GroupBy(mapping => mapping.TableName, StringComparer.OrdinalIgnoreCase)
                    .Where(table => table.All(mapping => !mapping.IsUpdateRelevant))
                    .Select(table => $"Every mapped column of '{table.Key}' is configured as NoUpdate for the model " +
                                     $"'{model.ClassName}' ({string.Join(", ", table.Select(x => x.ColumnName))}). A change there " +
                                     "no longer triggers an update; creation and deletion are unaffected."))
                .ToArray();
        }

        /// <summary>
        /// Resolves a model to the top of its relation chain through the RootClassName set while
        /// loading. An unknown name is logged and gives null, while a known model whose root is
        /// missing throws.
        /// </summary>
        public SynchronizedModel GetRootModel(string modelName)
        {
            if (_configurationData is null)
            {
                throw new InvalidOperationException();
            }

            var model = GetModelByName(modelName);

            if (model is null)
            {
                _logger.LogError("Model is not registered as synced: '" + modelName + "'!");
                return null;
            }

            var rootModel = GetModelByName(model.RootClassName);

            if (rootModel is null)
            {
                throw new InvalidOperationException(
                    $"Root model '{model.RootClassName}' of '{model.ClassName}' is not known!");
            }

            return rootModel;
        }

        /// <summary>
        /// Returns the first model, in load order, whose ExternalRelations contains the name; those
        /// sets ignore case. Gives null when no model lists the name as external.
        /// </summary>
        public SynchronizedModel GetExternalRelatedRootModel(string modelName)
        {
            if (_configurationData is null)
            {
                throw new InvalidOperationException();
            }

            return _configurationData.SynchronizedModels.FirstOrDefault(x =>
                x.ExternalRelations.Contains(modelName));
        }

        /// <summary>
        /// Strict lookup that throws for an unknown name, unlike FindModel, which returns null.
        /// </summary>
        public SynchronizedModel GetModel(string modelName)
        {
            return GetModelByName(modelName) ?? throw new InvalidOperationException("Model not found: '" + modelName + "'!");
        }

        public SynchronizedModel FindModel(string modelName)
        {
            return GetModelByName(modelName);
        }

        /// <summary>
        /// Case-insensitive linear search over the loaded models; if two class names differ only in
        /// case, the first in load order wins. Throws when called before InitAsync.
        /// </summary>
        private SynchronizedModel GetModelByName(string modelName)
        {
            if (_configurationData is null)
            {
                throw new InvalidOperationException();
            }

            return _configurationData.SynchronizedModels.FirstOrDefault(x =>
                x.ClassName.Equals(modelName, StringComparison.OrdinalIgnoreCase));
        }

        // Not private because of tests
        internal async Task<IConfigurationData> ProvideConfigurationDataAsync()
        {
            // Model names come from the object operations; without any, an empty ConfigurationData
            // is returned and no other context is queried.
            var modelNames = await GetModelNamesAsync();

            if (modelNames.IsNullOrEmpty())
            {
                return new ConfigurationData();
            }

            // The aggregate SourceTables and SourceMappings span all models, while each
            // SynchronizedModel built below gets per-model lists read from the contexts again.
            var sourceTables = await GetSourceTablesAsync(modelNames);
            var sourceMappings = await GetSourceMappingsAsync(modelNames);
            var shopObjectApprovalMappings = await _shopObjectApprovalMappingContext.GetObjectApprovalMappings();

            var configurationData = new ConfigurationData
            {
                SourceTables = sourceTables,
                SourceMappings = sourceMappings,
                ShopObjectApprovalMappings = shopObjectApprovalMappings,
                SynchronizedModels = await GetSynchronizedModelsAsync(modelNames)
            };

            // Roots are assigned only after every model exists, because GetRootModelName searches
            // the Relations and ExternalRelations of the whole list.
            foreach (var modelConfiguration in configurationData.SynchronizedModels)
            {
                // These models are always their own root
                if (modelConfiguration.ClassName is "InventoryItem" or "ProductVariant" or "ProductMedia")
                {
                    modelConfiguration.RootClassName = modelConfiguration.ClassName;
                    continue;
                }

                // A model that no other model lists as a relation gets an empty name back and so
                // becomes its own root.
                var rootModelName = GetRootModelName(modelConfiguration.ClassName,
                    configurationData.SynchronizedModels);
                modelConfiguration.RootClassName = string.IsNullOrEmpty(rootModelName)
                    ? modelConfiguration.ClassName
                    : rootModelName;
            }

            return configurationData;
        }

        /// <summary>
        /// Finds the first model in list order whose Relations or ExternalRelations contains the
        /// name, then climbs from that parent until a model without a parent is reached and returns
        /// that top model. Example: A.Relations holds B and C, and B.Relations holds C. For C the
        /// parent is A or B, depending on list order, and the climb ends at A either way. Empty
        /// means nothing contains the name.
        /// </summary>
        private string GetRootModelName(string modelName, List<SynchronizedModel> modelConfigurationList)
        {
            var parentModel = string.Empty;
            foreach (var modelConfiguration in modelConfigurationList)
            {
                if (modelConfiguration.ExternalRelations.Contains(modelName) ||
                    modelConfiguration.Relations.Contains(modelName))
                {
                    parentModel = modelConfiguration.ClassName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(parentModel))
            {
                return string.Empty;
            }

            // An empty result for the parent means the parent is the top; otherwise the root found
            // above it is passed through.
            if (string.IsNullOrEmpty(GetRootModelName(parentModel, modelConfigurationList)))
            {
                return parentModel;
            }

            return GetRootModelName(parentModel, modelConfigurationList);
        }

        /// <summary>
        /// Builds one SynchronizedModel per name. All object operations and approval mappings are
        /// read once before the loop, while source mappings, tables, fields and relations are read
        /// per model.
        /// </summary>
        private async Task<List<SynchronizedModel>> GetSynchronizedModelsAsync(string[] modelNames)
        {
            var objectOperationsBeforeAsync = await GetAllObjectOperationsAsync();
            var synchronizedModels = new List<SynchronizedModel>();
            var shopObjectApprovalMappingsAsync = await _shopObjectApprovalMappingContext.GetObjectApprovalMappings();
            foreach (var modelName in modelNames)
            {
                var sourceMappingsAsync = await GetSourceMappingsAsync(modelName);
                var sourceTablesAsync = await GetSourceTablesAsync(modelName);

                var synchronizedFields = await GetSynchronizedFieldsAsync(modelName);

                var allSourceTables = await GetAllSourceTablesAsync(modelName);
                // Relations holds every descendant reported by the model analyzer, not only direct
                // children, and compares names ignoring case.
                var childrenFlatRecursive = _modelAnalyzer.GetChildrenFlatRecursive(modelName)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // If the operations context returned null, this stays null and the three operation
                // flags below fall back to false.
                var allObjectOperations =
                    objectOperationsBeforeAsync?.Where(operation => operation.ModelName.Equals(modelName,
                        StringComparison.OrdinalIgnoreCase)).ToArray();

                // The model's own tables go on top of the descendant set; for a model without
                // descendants that set starts empty, so CompleteSourceTables equals its own
                // tables.
                sourceTablesAsync.ForEach(x => allSourceTables.Add(x));

                // CompleteSourceMappings add the model's approval-mapping columns to its
                // single-source mappings, while SourceMappings keep only the single-source
                // mappings with their update relevance.
                var synchronizedModel = new SynchronizedModel
                {
                    ClassName = modelName,
                    FieldList = synchronizedFields.ToList(),
                    SourceTables = sourceTablesAsync.ToList(),
                    CompleteSourceTables = allSourceTables,
                    CompleteSourceMappings = await GetCompleteSourceMappingsAsync(modelName, new Dictionary<string, string>(),
                        shopObjectApprovalMappingsAsync),
                    RealTimeLimit = RealTimeLimit,
                    Relations = childrenFlatRecursive,
                    ExternalRelations = await GetExternalRelationsAsync(childrenFlatRecursive, modelName),
                    SourceMappings = sourceMappingsAsync.ToList(),
                    ModelPriority = GetModelPriority(modelName),
                    ProcessingPriority = GetProcessingPriority(modelName),
                    InsertOperation = allObjectOperations?.Any(x =>
                        x.Description.Equals(InsertOperationDescription, StringComparison.OrdinalIgnoreCase)) ?? false,
                    UpdateOperation = allObjectOperations?.Any(x =>
                        x.Description.Equals(UpdateOperationDescription, StringComparison.OrdinalIgnoreCase)) ?? false,
                    DeleteOperation = allObjectOperations?.Any(x =>
                        x.Description.Equals(DeleteOperationDescription, StringComparison.OrdinalIgnoreCase)) ?? false
                };
                synchronizedModels.Add(synchronizedModel);
            }

            return synchronizedModels;
        }

        /// <summary>
        /// Finds models reached through shop-object relations that lie outside the model's own
        /// tree. Candidates are models with a non-obsolete operation that has a processor, minus
        /// the model itself and every name in the passed set, and a relation counts only if it is
        /// primary. Example: primary relations of Order to Customer and OrderLine, with OrderLine a
        /// descendant of Order, give only Customer.
        /// </summary>
        private async Task<HashSet<string>> GetExternalRelationsAsync(HashSet<string> directChildModels, string modelName)
        {
            // Without relations the result is an empty case-insensitive set, and the operations
            // context is not queried.
            var relations = await _shopObjectRelationContext.GetShopObjectRelationsAsync(modelName);
            if (relations.IsNullOrEmpty())
            {
                return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            var operations = await _objectOperationsContext.GetObjectOperationsAsync();
            var allModels = operations
                .Where(x => x.HasProcessor)
                .Where(x => !x.IsObsolete)
                .Select(x => x.ModelName)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToHashSet(StringComparer.OrdinalIgnoreCase);
            allModels.Remove(modelName);
            // The passed set is the flat recursive child list, so every descendant is excluded,
            // not just direct children.
            allModels = allModels.Except(directChildModels).ToHashSet(StringComparer.OrdinalIgnoreCase);

            var externals = relations.Where(x => allModels.Contains(x.Object))
                .Where(x => x.IsPrimary)
                .Select(x => x.Object)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            return externals;
        }

        /// <summary>
        /// Collects the source tables of the model and every descendant, ignoring case. A model
        /// without descendants gets an empty set here, and the caller adds its own tables
        /// afterwards.
        /// </summary>
        private async Task<HashSet<string>> GetAllSourceTablesAsync(string modelName)
        {
            var childrenFlatRecursive = _modelAnalyzer.GetChildrenFlatRecursive(modelName);
            if (childrenFlatRecursive.IsNullOrEmpty())
            {
                return new HashSet<string>();
            }

            var tableNamesAsync = await GetSourceTablesAsync(modelName);
            // The case-insensitive set keeps a table once, even when it is read for several
            // descendants or read repeatedly.
            var allSourceTables = new HashSet<string>(tableNamesAsync, StringComparer.OrdinalIgnoreCase);
            foreach (var childFlatRecursive in childrenFlatRecursive)
            {
                (await GetSourceTablesAsync(childFlatRecursive)).ForEach(x => allSourceTables.Add(x));
                (await GetSourceTablesAsync(childFlatRecursive)).ForEach(x => allSourceTables.Add(x));
            }

            return allSourceTables;
        }

        /// <summary>
        /// Combines the model's single-source mappings with its approval mappings. Approval entries
        /// without a table, or whose table starts with SC_PrimaryKeys_, are skipped; the rest are
        /// lowercased before merging.
        /// </summary>
        private async Task<List<SourceMapping>> GetCompleteSourceMappingsAsync(string synchronizedModel,
            IDictionary<string, string> modelRelations, IEnumerable<IShopObjectApprovalMapping> shopObjectApprovalMappings)
        {
            var sourceMappingsAsync = new List<SourceMapping>(await GetSourceMappingsAsync(synchronizedModel));
            foreach (var approvalMapping in shopObjectApprovalMappings.Where(x => string.Equals(x.ModelName, synchronizedModel, StringComparison.OrdinalIgnoreCase))
                         .Where(IsChangeSource)
                         .Where(x => !x.Table.StartsWith("SC_PrimaryKeys_")))
            {
                // These entries carry no join key; after deduplication, a matching single-source
                // entry's join key and update relevance still count.
                sourceMappingsAsync.Add(new SourceMapping(approvalMapping.Table.ToLowerInvariant(), approvalMapping.Column.ToLowerInvariant()));
            }

            // Deduplication ignores case, so a lowercased approval column that repeats a
            // single-source mapping merges into it. The merged entry keeps the single-source
            // spelling, which comes first in the list.
            return DeduplicateSourceMappings(sourceMappingsAsync).ToList();
        }

        /// <summary>
        /// Grouping uses default string equality, so model names differing only in case stay
        /// separate entries.
        /// </summary>
        private async Task<string[]> GetModelNamesAsync()
        {
            var objectOperations = await _objectOperationsContext.GetObjectOperationsAsync();
            return objectOperations
                .GroupBy(x => x.ModelName)
                .Select(x => x.Key).ToArray();
        }

        /// <summary>
        /// Each object property becomes a field whose Path is prefixed with the model name and a
        /// slash; property path price on ProductVariant becomes ProductVariant/price.
        /// </summary>
        private async Task<SynchronizedModelField[]> GetSynchronizedFieldsAsync(string modelName)
        {
            var objectPropertiesAsync = await _objectPropertyContext.GetObjectPropertiesAsync(modelName);
            return objectPropertiesAsync.Select(p => new SynchronizedModelField
            {
                ClassName = p.ModelName,
                ColumnName = p.PropertyNameFormatted,
                Path = p.ModelName + "/" + p.Path,
                NoUpdate = p.NoUpdate,
                ShopifyRequired = p.ShopifyRequired
            }).ToArray();
        }

        /// <summary>
        /// Returns the operations of all models; GetSynchronizedModelsAsync filters them per model.
        /// </summary>
        private async Task<IObjectOperation[]> GetAllObjectOperationsAsync()
        {
            return await _objectOperationsContext.GetObjectOperationsAsync();
        }

        private async Task<string[]> GetSourceTablesAsync(string[] modelNames)
        {
            return ToSourceTableNames(await _singleSourceMappingContext.GetSingleSourceMappingsAsync(modelNames));
        }

        /// <summary>
        /// Distinct keeps the first spelling met and drops later names that differ only in case:
        /// AR_Customer, ar_customer, IM_Item gives AR_Customer, IM_Item.
        /// </summary>
        internal static string[] ToSourceTableNames(IEnumerable<ISingleSourceMapping> mappings)
        {
            return mappings.Select(x => x.TableName).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private async Task<string[]> GetSourceTablesAsync(string modelName)
        {
            return ToSourceTableNames(await _singleSourceMappingContext.GetSingleSourceMappingsAsync(modelName));
        }

        /// <summary>
        /// Applied both to the aggregate SourceMappings and to each model's CompleteSourceMappings,
        /// so entries whose table is blank or whitespace-only appear in neither.
        /// </summary>
        internal static bool IsChangeSource(IShopObjectApprovalMapping approvalMapping)
        {
            // An approval mapping without a source table has nothing to watch.
            return !string.IsNullOrWhiteSpace(approvalMapping.Table);
        }

        /// <summary>
        /// Groups rows by lowercased model and table and turns each declaration into its parsed
        /// column list joined with semicolons. Blank results are ignored and identical ones count
        /// once, so a group conflicts only with two or more distinct non-blank declarations.
        /// Example: two Customer / AR_Customer rows declaring the same key pass, but a third row
        /// declaring a different key fails the group.
        /// </summary>
        internal static void EnsureConsistentJoinKeys(IEnumerable<ISingleSourceMapping> mappings)
        {
            // A join key is declared once per model and table (column AdditionalPrimaryKeyOfficeLine).
            // Several differing declarations for one model and table contradict each other; the
            // synchronisation does not start until the configuration is corrected. Stays internal
            // because of tests.
            var conflicting = mappings
                .GroupBy(x => x.ModelName.ToLowerInvariant() + " / " + x.TableName.ToLowerInvariant())
                .Select(group => new
                {
                    Source = group.Key,
                    Declarations = group.Select(x =>
                            string.Join(";", SourceMapping.ParseJoinKeyColumns(x.AdditionalPrimaryKeyOfficeLine)))
                        .Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToArray()
                })
                .Where(x => x.Declarations.Length > 1)
                .ToArray();

            if (conflicting.Length == 0)
            {
                return;
            }

            // All conflicting groups go into one exception, each written as key declares [x] and
            // [y].
            var detail = string.Join(", ",
                conflicting.Select(x => $"{x.Source} declares [" + string.Join("] and [", x.Declarations) + "]"));
            throw new InvalidOperationException(
                "Contradictory join keys in SC_Config_SingleSourceMappings (column " +
                $"AdditionalPrimaryKeyOfficeLine): {detail}. A model and source table " +
                "may declare at most one join key. The synchronisation does not start until the " +
                "configuration is corrected.");
        }

        /// <summary>
        /// Builds the configuration-wide list from every single-source mapping with its join key,
        /// plus each approval mapping of these models that names a table. Unlike the per-model
        /// path, approval tables are neither lowercased nor filtered by the SC_PrimaryKeys_ prefix.
        /// Duplicates are removed by Distinct through SourceMapping's own equality, not by the
        /// case-insensitive grouping of DeduplicateSourceMappings.
        /// </summary>
        private async Task<SourceMapping[]> GetSourceMappingsAsync(string[] modelNames)
        {
            var sourceMappings = await _singleSourceMappingContext.GetSingleSourceMappingsAsync(modelNames);
            // Validation runs before any mapping is built, so a conflict aborts loading.
            EnsureConsistentJoinKeys(sourceMappings);

            var tableNames = sourceMappings.Select(x =>
                new SourceMapping(x.TableName, x.ColumnName, x.AdditionalPrimaryKeyOfficeLine)).ToArray();

            var shopObjectApprovalMappings =
                (await _shopObjectApprovalMappingContext.GetObjectApprovalMappings()).Where(x =>
                    modelNames.Contains(x.ModelName, StringComparer.OrdinalIgnoreCase)).Where(IsChangeSource);
            var objectApprovals = shopObjectApprovalMappings.Select(x =>
                new SourceMapping(x.Table, x.Column)).ToArray();

            List<SourceMapping> allMappings = new List<SourceMapping>();
            allMappings.AddRange(tableNames);
            allMappings.AddRange(objectApprovals);

            return allMappings.Distinct().ToArray();
        }

        /// <summary>
        /// Per-model mappings carry update relevance, which depends on the model's omittable
        /// fields.
        /// </summary>
        private async Task<SourceMapping[]> GetSourceMappingsAsync(string modelName)
        {
            var sourceMappings = await _singleSourceMappingContext.GetSingleSourceMappingsAsync(modelName);
            EnsureConsistentJoinKeys(sourceMappings);

            // A mapping whose property is omittable is not relevant for updates.
            return ToSourceMappings(sourceMappings, await GetOmittableFieldNamesAsync(modelName));
        }

        private async Task<IReadOnlySet<string>> GetOmittableFieldNamesAsync(string modelName)
        {
            // Only a field flagged NoUpdate that Shopify does not require is omittable.
            var fields = await GetSynchronizedFieldsAsync(modelName);
            // The set ignores case and holds formatted property names (ColumnName), which
            // ToSourceMappings checks against each mapping's PropertyName.
            return fields.Where(x => x.NoUpdate && !x.ShopifyRequired).Select(x => x.ColumnName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each mapping is update-relevant unless its PropertyName is in omittableFields, and
        /// duplicates are merged afterwards. Example: with omittableFields {Name}, a row for Name
        /// gets false and a row for Email gets true.
        /// </summary>
        internal static SourceMapping[] ToSourceMappings(IEnumerable<ISingleSourceMapping> singleSourceMappings, IReadOnlySet<string> omittableFields)
        {
            return DeduplicateSourceMappings(singleSourceMappings.Select(x =>
                    new SourceMapping(x.TableName, x.ColumnName, x.AdditionalPrimaryKeyOfficeLine, !omittableFields.Contains(x.PropertyName))));
        }

        /// <summary>
        /// Merges mappings with the same table and column, ignoring case. The first entry's
        /// spelling is kept, the join key is the first non-blank JoinKeyColumns in the group, and
        /// the result is update-relevant if any member is. Example: AR_Customer.Name (not relevant,
        /// no key) and ar_customer.name (relevant, with a key) merge into AR_Customer.Name,
        /// relevant, with the second entry's key.
        /// </summary>
        internal static SourceMapping[] DeduplicateSourceMappings(IEnumerable<SourceMapping> sourceMappings)
        {
            return sourceMappings
                .GroupBy(x => x.TableName + "|" + x.ColumnName, StringComparer.OrdinalIgnoreCase)
                .Select(x => new SourceMapping(x.First().TableName, x.First().ColumnName,
                    x.Select(m => m.JoinKeyColumns).FirstOrDefault(m => !string.IsNullOrWhiteSpace(m)),
                    x.Any(m => m.IsUpdateRelevant)))
                .ToArray();
        }

        /// <summary>
        /// Builds the five tiers from ProcessingPriorityDefaults with rising base values: 1 for
        /// real time, RealTimeLimit (10) for manual insert, 100 for mass insert, 1000 for errors
        /// and 10000 for system errors.
        /// </summary>
        private static ProcessingPriority GetProcessingPriority(string modelName)
        {
            var modelPriority = new ProcessingPriority
            {
                RealTimeProcessingPriorityValue =
                    ProcessingPriorityDefaults.GetProcessingPriorityValue(modelName, 1),
                ManualInsertProcessingPriorityValue =
                    ProcessingPriorityDefaults.GetProcessingPriorityValue(modelName, RealTimeLimit),
                MassInsertProcessingPriorityValue =
                    ProcessingPriorityDefaults.GetProcessingPriorityValue(modelName, 100),
                ErrorProcessingPriorityValue =
                    ProcessingPriorityDefaults.GetProcessingPriorityValue(modelName, 1000),
                SystemErrorProcessingPriorityValue =
                    ProcessingPriorityDefaults.GetProcessingPriorityValue(modelName, 10000)
            };
            return modelPriority;
        }

        /// <summary>
        /// Taken from ProcessingPriorityDefaults by model name alone, so no loaded context affects
        /// it.
        /// </summary>
        private static ConnectivityModelPriority GetModelPriority(string modelName)
        {
            return ProcessingPriorityDefaults.GetModelPriority(modelName);
        }
    }
}
