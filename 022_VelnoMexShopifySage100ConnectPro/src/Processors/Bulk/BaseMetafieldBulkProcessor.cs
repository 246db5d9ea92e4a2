using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.MetaFields;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal abstract class BaseMetafieldBulkProcessor(
    IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseBulkProcessor<MetaFieldsSetBulkResponse>(dataTransferModule, changeRequestResponseHandler)
{
    private const string TypeMismatchCode = "INVALID_TYPE";

    protected abstract string DefinitionAdminPath { get; }

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<MetaFieldsSetBulkResponse> operationResponse, CrudOperationType crudOperationType, IConnectivityChangeRequest changeRequest)
    {
        var id = operationResponse.Data?.MetaFieldsSet?.MetaFields?.FirstOrDefault()?.Id;
        if (string.IsNullOrWhiteSpace(id))
        {
            yield break;
        }

        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, id),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = crudOperationType,
            ModelName = ModelName
        };
    }

    protected override (ProcessingErrorType ErrorType, string Message) DescribeError(
        IBulkOperationResponse<MetaFieldsSetBulkResponse> response)
    {
        var typeMismatch = response.Data?.MetaFieldsSet?.UserErrors?
            .FirstOrDefault(error => TypeMismatchCode.Equals(error.Code, StringComparison.OrdinalIgnoreCase));

        if (typeMismatch is null)
        {
            return base.DescribeError(response);
        }

        // Shopify fixes a metafield definition's type when it is created and only ever refuses a change,
        // so a SC_Config_MetafieldMappings row moved to a new type cannot reconcile the shop on its own:
        // a definition that already exists wins. This names the refusal after its cause, since Shopify's
        // own text ("Input does not match definition type for namespace: ...") does not say what to do.
        var message = "The metafield type catalogued in SC_Config_MetafieldMappings does not match the metafield"
            + " definition that already exists in this shop. Shopify does not allow the type of a definition to"
            + $" be changed, so this will be refused again on every further change of this owner. Either set the"
            + $" catalogue row back to the type the definition has, or delete the definition in the Shopify admin ({DefinitionAdminPath})"
            + $" and let the connector create it anew - note that deleting it takes the values already written with it."
            + $" Shopify reported: {response.GetErrorMessage()}";

        return (ProcessingErrorType.Validation, message);
    }
}
