/*
 * The smallest shape of a detected change: the model name, the CRUD operation and the ERP primary
 * key, which IConnectivityChangeRequest extends with queue state.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request
{
    public interface IChangeDetectionOperation
    {
        string ModelName { get; set; }

        CrudOperationType OperationType { get; set; }

        ErpPrimaryKey PrimaryKey { get; }
    }
}
