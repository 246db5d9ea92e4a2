using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Activation;

/// <summary>
/// Reads the change tracking definitions whose setup state the validator checks.
/// </summary>
internal class ChangeTrackingDefinitionActivationManager : IChangeTrackingDefinitionActivationManager
{
    private readonly IDatabaseContext _databaseContext;

    public ChangeTrackingDefinitionActivationManager(IDatabaseContext databaseContext)
    {
        _databaseContext = databaseContext;
    }

    public async Task<IList<ChangeTrackingDefinition>> GetChangeTrackingDefinitionsAsync()
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetChangeTrackingDefinitionsCommand(), false);
        return table.Rows.Cast<DataRow>().Select(row => new ChangeTrackingDefinition(row)).ToList();
    }
}
