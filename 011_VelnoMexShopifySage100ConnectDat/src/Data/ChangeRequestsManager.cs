/*
 * Turns SC_ChangeRequests queries into IConnectivityChangeRequest arrays and runs the related
 * commands. Command text comes from the injected ChangeDetectionCommandBuilder, mostly through
 * instance methods; delete uses a static builder method instead. Every command runs through
 * StaticSqlHelper. Both read paths share one private helper that maps each returned row. A request
 * built from a transfer error exists only in memory, because nothing is written at that step.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data;

/// <summary>
/// Reads, creates and deletes the rows of SC_ChangeRequests through the change detection command builder.
/// </summary>
internal class ChangeRequestsManager : IChangeRequestsManager
{
    private readonly IDatabaseContext _databaseContext;
    private readonly ChangeDetectionCommandBuilder _commandBuilder;

    public ChangeRequestsManager(IDatabaseContext databaseContext, ChangeDetectionCommandBuilder commandBuilder)
    {
        _databaseContext = databaseContext;
        _commandBuilder = commandBuilder;
    }

    public async Task<IConnectivityChangeRequest[]> GetPendingChangeRequestObjectsAsync(int limit)
    {
        // The limit is passed into the builder's command; the resulting rows are mapped like every
        // other read.
        return await GetChangeRequestObjectsAsync(_commandBuilder.GetPendingChangeRequestObjects(limit));
    }

    public async Task<IConnectivityChangeRequest[]> GetChangeRequestObjectsAsync()
    {
        return await GetChangeRequestObjectsAsync(_commandBuilder.GetChangeRequestObjects());
    }

    public ChangeRequestObject CreateChangeRequestObject(DataTransferError transferError)
    {
        // One ErpPrimaryKey instance serves both as the constructor argument and as
        // ErpPrimaryKeyValues, so the two refer to the same object.
        var primaryKey = new ErpPrimaryKey(transferError.ErpPrimaryKey);
        // Model name and operation type are copied from the error. Source is fixed to
        // ProcessingError and ProcessingState to New.
        return new ChangeRequestObject(primaryKey)
        {
            ModelName = transferError.ModelName,
            OperationType = transferError.OperationType,
            Source = ChangeRequestSource.ProcessingError,
            ProcessingState = ConnectivityProcessingState.New,
            ErpPrimaryKeyValues = primaryKey
        };
    }

    public async Task DeleteChangeRequestObjectAsync(Guid guid)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeDetectionCommandBuilder.DeleteChangeRequestObject(guid), false);
    }

    public async Task<int> GetTransferAllCountAsync(string modelName, short shopId, IShopObjectApprovalMapping[] approvals)
    {
        // This builder call is asynchronous, unlike the read builders, so the command must be
        // awaited before it runs. The count comes back as a scalar int.
        var command = await _commandBuilder.GetTransferAllCountAsync(modelName, shopId, approvals);
        return await StaticSqlHelper.ExecuteScalarAsync<int>(_databaseContext, command, false);
    }

    public async Task<int> TransferAllAsync(IDatabaseContext databaseContext, string modelName, short shopId, IShopObjectApprovalMapping[] approvals, int processingPriority)
    {
        var command = await _commandBuilder.TransferAllAsync(modelName, shopId, approvals, processingPriority);
        // Runs on the databaseContext argument, not on the context the class holds, and returns
        // the scalar int as it is.
        return await StaticSqlHelper.ExecuteScalarAsync<int>(databaseContext, command, false);
    }

    private async Task<IConnectivityChangeRequest[]> GetChangeRequestObjectsAsync(Microsoft.Data.SqlClient.SqlCommand command)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, command, false);
        // Each row becomes a ChangeRequestObject cast to the interface; an empty result gives an
        // empty array.
        return table.Rows.Cast<DataRow>().Select(row => (IConnectivityChangeRequest)new ChangeRequestObject(row)).ToArray();
    }
}
