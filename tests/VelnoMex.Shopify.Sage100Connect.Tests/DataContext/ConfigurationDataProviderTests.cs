/*
 * Checks that ConfigurationDataProvider, after InitAsync, builds its synchronized models from the
 * model analyzer's child lists, the object operations, and the single-source and approval
 * mappings. One private class implements all six interfaces the provider takes, so the same
 * instance fills every context slot of the constructor. Its data describe a Customer model with
 * CustomerAddress as its only child. The tests read the result back through
 * ProvideConfigurationData, GetModel, FindModel and GetRootModel.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

namespace VelnoMex.Shopify.Sage100Connect.Tests.DataContext;

public class ConfigurationDataProviderTests
{
    /// <summary>The configuration tables as the contexts read them: one customer with addresses below it.</summary>
    private sealed class Config : IModelAnalyzer, IObjectPropertyContext, IObjectOperationsContext, IShopObjectRelationContext,
        ISingleSourceMappingContext, IShopObjectApprovalMappingContext
    {
        /// <summary>
        /// With only one level of children, the direct and the recursive child lists are the same,
        /// so one method answers both.
        /// </summary>
        public string[] GetDirectChildren(string modelName) => GetChildrenFlatRecursive(modelName);
        public string[] GetChildrenFlatRecursive(string modelName) => modelName == "Customer" ? ["CustomerAddress"] : [];
        public ModelProperty[] GetModelProperties(string modelName) => [];
        public Task<IObjectProperty[]> GetObjectPropertiesAsync(string modelName) => Task.FromResult<IObjectProperty[]>([]);
        public Task UpsertObjectPropertyAsync(ModelProperty modelProperty) => Task.CompletedTask;
        public Task<IShopObjectRelation[]> GetShopObjectRelationsAsync(string modelName) => Task.FromResult<IShopObjectRelation[]>([]);
        /// <summary>
        /// Empty unless a test sets it in an initializer, as the approval test does with one
        /// mapping.
        /// </summary>
        public IShopObjectApprovalMapping[] ApprovalMappings { get; init; } = [];
        public Task<IShopObjectApprovalMapping[]> GetObjectApprovalMappings() => Task.FromResult(ApprovalMappings);

        /// <summary>
        /// Customer gets insert and update but no delete, while CustomerAddress gets only delete,
        /// so the first test can see each flag land on its own model.
        /// </summary>
        public Task<IObjectOperation[]> GetObjectOperationsAsync() => Task.FromResult<IObjectOperation[]>(
        [
            new ObjectOperation(new ObjectOperationSpec("Customer", MethodType.Insert)),
            new ObjectOperation(new ObjectOperationSpec("Customer", MethodType.Update)),
            new ObjectOperation(new ObjectOperationSpec("CustomerAddress", MethodType.Delete))
        ]);

        /// <summary>
        /// One source column per model, each in a different table, so a model's own tables can be
        /// told apart from the tables of its whole subtree.
        /// </summary>
        private static readonly ISingleSourceMapping[] Mappings =
        [
            new SingleSourceMapping("Customer", "Name", "KHKKontokorrent", "Matchcode"),
            new SingleSourceMapping("CustomerAddress", "Street", "KHKAdressen", "Strasse")
        ];

        public Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string modelName) =>
            Task.FromResult(Mappings.Where(x => x.ModelName == modelName).ToArray());

        /// <summary>
        /// Filters by membership in the given names, so asking for Customer and CustomerAddress
        /// together returns both rows.
        /// </summary>
        public Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string[] modelNames) =>
            Task.FromResult(Mappings.Where(x => modelNames.Contains(x.ModelName)).ToArray());
    }

    [Fact]
    public async Task InitAsync_BuildsTheSynchronizedModelsWithRootsAndOperations()
    {
        var config = new Config();
        var provider = new ConfigurationDataProvider(config, NullLogger<ConfigurationDataProvider>.Instance,
            config, config, config, config, config);

        await provider.InitAsync(CancellationToken.None);

        // The child follows its root in the list, and GetRootModel maps it back to Customer.
        var models = provider.ProvideConfigurationData().SynchronizedModels;
        Assert.Equal(["Customer", "CustomerAddress"], models.Select(x => x.ClassName));
        Assert.Equal("Customer", provider.GetRootModel("CustomerAddress").ClassName);

        // A lowercase name still finds Customer, so GetModel matches names regardless of case.
        var customer = provider.GetModel("customer");
        Assert.True(customer.InsertOperation && customer.UpdateOperation && !customer.DeleteOperation);
        // SourceTables holds only the model's own mapping table, while CompleteSourceTables also
        // holds the child's KHKAdressen; Order() keeps the check independent of the order in which
        // tables are gathered.
        Assert.Equal(["KHKKontokorrent"], customer.SourceTables);
        Assert.Equal(["KHKAdressen", "KHKKontokorrent"], customer.CompleteSourceTables.Order());
        Assert.True(provider.FindModel("CustomerAddress").DeleteOperation);
        // FindModel returns null for a name that has no model.
        Assert.Null(provider.FindModel("Order"));
    }

    [Fact]
    public async Task InitAsync_AddsAnApprovalMappingToTheModelWhateverTheCaseOfItsModelName()
    {
        var approval = Substitute.For<IShopObjectApprovalMapping>();
        approval.ModelName = "customer";
        approval.Table = "KHKKontokorrent";
        approval.Column = "USER_ShopifyAnlage";
        var config = new Config { ApprovalMappings = [approval] };
        var provider = new ConfigurationDataProvider(config, NullLogger<ConfigurationDataProvider>.Instance,
            config, config, config, config, config);

        await provider.InitAsync(CancellationToken.None);

        // The approval mapping ends up on Customer even though its ModelName was given as
        // lowercase customer, and its table and column are stored lowercased.
        Assert.Contains(new SourceMapping("khkkontokorrent", "user_shopifyanlage"), provider.GetModel("Customer").CompleteSourceMappings);
    }
}
