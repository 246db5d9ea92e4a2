/*
 * Builds the query that reads shop object approval mappings, optionally widened by model
 * relations. Without relations, each mapping row is its own root. With relations, a UNION ALL adds
 * one row per relation whose RelatedTo is a mapped model. That row keeps the root's Mandant,
 * ShopId, Table and Column but takes the relation's Mappings.
 */
using Microsoft.Data.SqlClient;
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public static class ShopObjectApprovalCommandBuilder
{
    private const string GetApprovalMappingsCommand = "SELECT mapp.[ModelName], mapp.[ModelName] [RootModelName], mapp.[Mandant], mapp.[ShopId], mapp.[Table], mapp.[Column], mapp.[RelationMapping] FROM [dbo].[SC_Config_ShopObjectApprovalMappings] mapp";
    private const string ModelRelationsIncluded = " UNION ALL SELECT rel.[Object], mapp.[ModelName] [RootModelName], mapp.[Mandant], mapp.[ShopId], mapp.[Table], mapp.[Column], rel.[Mappings] FROM [dbo].[SC_Config_ShopObjectApprovalMappings] mapp INNER JOIN [dbo].[SC_Config_ShopObjectRelations] rel ON mapp.[ModelName] = rel.[RelatedTo]";

    public static SqlCommand GetApprovalMappings(bool modelRelationsIncluded)
    {
        var queryBuilder = new StringBuilder();
        queryBuilder.Append(GetApprovalMappingsCommand);

        if (modelRelationsIncluded)
        {
            queryBuilder.Append(ModelRelationsIncluded);
        }

        // The command carries no connection or parameters, so the caller attaches a connection
        // before executing it.
        return new SqlCommand(queryBuilder.ToString());
    }
}
