/*
 * Change-detection operation whose primary key is fixed by the constructor.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

public class ModifiedChangeDetectionOperation(ErpPrimaryKey primaryKey) : IChangeDetectionOperation
{
    /// <summary>
    /// ModelName is null and OperationType holds the enum default until the caller sets them after
    /// construction.
    /// </summary>
    public string? ModelName { get; set; }
    public CrudOperationType OperationType { get; set; }
    public ErpPrimaryKey PrimaryKey { get; } = primaryKey;
}
