/*
 * Checks the two filters that the transfer handler is given: GroupMemberGate and
 * ChangeRequestValidator. GroupMemberGate drops writes that clash with product grouping and
 * discards them through the change request context. ChangeRequestValidator accepts only the models
 * listed in the configuration. Both get substitutes for their data, so only their decisions are
 * tested.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Validation;
using static VelnoMex.Shopify.Sage100Connect.Tests.Processing.Fakes;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class GateTests
{
    [Fact]
    public async Task GroupMembersKeepOnlyVariantLevelWritesAndLeadArticlesNoneButTheGroup()
    {
        var groups = Substitute.For<IProductGroupContext>();
        var changeRequests = Substitute.For<IChangeRequestContext>();
        // For shop 1, article M1 is a group member and L1 a group lead; X1 is neither, so its
        // Product request passes untouched.
        groups.GetMemberArticleNumbersAsync(1).Returns(new HashSet<string> { "M1" });
        groups.GetLeadArticleNumbersAsync(1).Returns(new HashSet<string> { "L1" });
        var memberProduct = Request("Product", article: "M1");
        var memberVariant = Request("ProductVariant", article: "M1");
        var leadVariant = Request("ProductVariant", article: "L1");
        var leadMetafield = Request("ProductMetafield", article: "L1");
        var group = Request("ProductGroup", article: "L1");
        var other = Request("Product", article: "X1");

        var gate = new GroupMemberGate(new(groups), new(changeRequests), NullLogger<GroupMemberGate>.Instance);
        var passed = await gate.FilterAsync([memberProduct, memberVariant, leadVariant, leadMetafield, group, other]);

        // Passed requests keep their input order. Of the member's requests only the ProductVariant
        // survives. Of the lead's requests the ProductVariant is dropped, while the metafield and
        // the ProductGroup pass.
        Assert.Equal([memberVariant, leadMetafield, group, other], passed);
        // Both dropped requests are discarded in a single call, with their Guids in input order.
        await changeRequests.Received(1).DiscardAsync(Arg.Is<Guid[]>(x => x.SequenceEqual(new[] { memberProduct.Guid, leadVariant.Guid })));
    }

    [Fact]
    public async Task OnlyChangeRequestsOfConfiguredModelsAreValid()
    {
        var configuration = Substitute.For<IConfigurationData>();
        configuration.SynchronizedModels.Returns([new SynchronizedModel { ClassName = "Product", ProcessingPriority = new(), ModelPriority = ConnectivityModelPriority.High }]);
        var validator = new ChangeRequestValidator(NullLogger<ChangeRequestValidator>.Instance, new(configuration));

        // The lowercase name still matches the configured Product, so the model lookup ignores
        // case; an unlisted model is rejected.
        Assert.True(await validator.ValidateAsync(Request("product")));
        Assert.False(await validator.ValidateAsync(Request("Unknown")));
    }
}
