/*
 * Builds NSubstitute change requests for the processing tests, each with shop 1, a fresh Guid and
 * an ERP key built from the given article; the settable properties keep whatever the tests or the
 * code under test assign.
 */
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

internal static class Fakes
{
    public static IConnectivityChangeRequest Request(string modelName, CrudOperationType operationType = CrudOperationType.Create, string? shopifyId = null, string? bulkId = null, string article = "A1")
    {
        var request = Substitute.For<IConnectivityChangeRequest>();
        request.Guid.Returns(Guid.NewGuid());
        request.ShopId.Returns((short)1);
        // The same key object comes back on every read, so assertions can pass request.PrimaryKey
        // back as an expected argument.
        request.PrimaryKey.Returns(new ErpPrimaryKey { ["Artikelnummer"] = article, ["Mandant"] = 1 });
        request.ModelName = modelName;
        request.OperationType = operationType;
        request.ShopifyId = shopifyId;
        request.BulkId = bulkId;
        return request;
    }
}
