/*
 * Creates parameterized commands over SC_Config_ShopObjectRelations. One lists the relations
 * touching a model from either side, including the IsPrimary flag. The other returns the two model
 * names of a single relation found by its Identifier. The caller attaches the connection.
 */
using Microsoft.Data.SqlClient;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public static class ShopObjectRelationCommandBuilder
{
    private const string GetShopObjectRelationsCommand = "SELECT [Object], [RelatedTo], [Mappings], [IsPrimary] FROM [dbo].[SC_Config_ShopObjectRelations] WHERE [Object] = @ModelName OR [RelatedTo] = @ModelName";
    /// <summary>
    /// Unlike the approval variant, this lookup returns the Object and RelatedTo names rather than
    /// column names.
    /// </summary>
    private const string GetShopObjectRelationMappingsCommand = "SELECT [Object], [RelatedTo] FROM [dbo].[SC_Config_ShopObjectRelations] WHERE [Identifier] = @Identifier";

    public static SqlCommand GetShopObjectRelations(string modelName)
    {
        var command = new SqlCommand(GetShopObjectRelationsCommand);
        command.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = modelName;
        return command;
    }

    public static SqlCommand GetShopObjectRelationMappings(string identifier)
    {
        var command = new SqlCommand(GetShopObjectRelationMappingsCommand);
        command.Parameters.Add("@Identifier", SqlDbType.NVarChar).Value = identifier;
        return command;
    }
}
