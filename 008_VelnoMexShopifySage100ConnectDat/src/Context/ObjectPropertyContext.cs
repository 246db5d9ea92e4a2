/*
 * Loads and saves field metadata for a named model through the shared database context. Reading
 * runs the builder's property list command and turns each returned row into an ObjectProperty.
 * Saving runs the builder's mapping command with updateProperties set. The SQL text for both comes
 * from ObjectPropertyCommandBuilder.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// <inheritdoc cref="IObjectPropertyContext" />
/// </summary>
public class ObjectPropertyContext : DataContext, IObjectPropertyContext
{
    public ObjectPropertyContext(
        IDatabaseContext databaseContext,
        IPrimaryKeyManager primaryKeyManager,
        IQueryBuilderFactory queryBuilderFactory) :
        base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    public async Task<IObjectProperty[]> GetObjectPropertiesAsync(string modelName)
    {
        var command = ObjectPropertyCommandBuilder.GetModelPropertyListCommand(modelName);
        // withLocking: false is passed on both calls, so neither call waits for a table lock.
        var dataTable = await this.DatabaseContext.GetDataTableAsync(command, withLocking: false);
        var list = new List<IObjectProperty>();

        // One ObjectProperty is built per row, in the order the table returns them; an empty table
        // yields an empty array, not null.
        foreach (DataRow row in dataTable.Rows)
        {
            list.Add(new ObjectProperty(row));
        }

        return list.ToArray();
    }

    public async Task UpsertObjectPropertyAsync(ModelProperty modelProperty)
    {
        // insertNotExistingItems: true is the only value this class passes to the builder.
        var command = ObjectPropertyCommandBuilder.GetUpdatePropertiesMappingCommand(modelProperty, insertNotExistingItems: true);
        await this.DatabaseContext.ExecuteNonQueryAsync(command, withLocking: false);
    }
}
