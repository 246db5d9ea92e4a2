/*
 * Supplies the text of two queries over SC_Config_SingleSourceMappings that share the same column
 * list. One is limited to a single model, and the other returns the rows for all models.
 */
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public class SingleSourceMappingsQueryBuilder
{
    public static string GetSingleSourceMappingsCommand()
    {
        var queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT ModelName, PropertyName, [TableName], [ColumnName], [AdditionalPrimaryKeyOfficeLine]");
        queryBuilder.AppendLine("FROM [dbo].[SC_Config_SingleSourceMappings]");
        queryBuilder.AppendLine("WHERE [ModelName] = @ModelName");
        return queryBuilder.ToString();
    }

    /// <summary>
    /// Loads the single-source mappings of every model in one call.
    /// </summary>
    public static string GetAllSingleSourceMappingsCommand()
    {
        // Without a WHERE clause, no parameter needs to be bound.
        var queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT ModelName, PropertyName, [TableName], [ColumnName], [AdditionalPrimaryKeyOfficeLine]");
        queryBuilder.AppendLine("FROM [dbo].[SC_Config_SingleSourceMappings]");
        return queryBuilder.ToString();
    }
}
