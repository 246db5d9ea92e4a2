/*
 * One row of SC_Config_ShopObjectApprovalMappings: the ERP column that releases a model for a shop.
 * RelationMapping names the SC_Config_ShopObjectRelations rows that join the model to that table.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using System.Collections.Generic;
using System.Data;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public class ShopObjectApprovalMapping : IShopObjectApprovalMapping
{
    /// <summary>
    /// Unlike ObjectOperation, it indexes the row directly, so a table missing any of these columns
    /// makes the DataRow indexer throw an ArgumentException.
    /// </summary>
    public ShopObjectApprovalMapping(DataRow row)
    {
        ModelName = ConversionHelper.ToString(row["ModelName"]);
        RootModelName = ConversionHelper.ToString(row["RootModelName"]);
        Mandant = ConversionHelper.ToInt16(row["Mandant"]);
        ShopId = ConversionHelper.ToInt16(row["ShopId"]);
        Table = ConversionHelper.ToString(row["Table"]);
        Column = ConversionHelper.ToString(row["Column"]);
        // Kept as raw text; the RelationMappings list starts empty and is filled only through
        // AddRelationMapping.
        RelationMapping = ConversionHelper.ToString(row["RelationMapping"]);
    }

    public string ModelName { get; set; }
    public string RootModelName { get; set; }
    public short Mandant { get; set; }
    public short ShopId { get; set; }
    public string Table { get; set; }
    public string Column { get; set; }
    public string RelationMapping { get; set; }
    public List<IShopObjectApprovalRelationMapping> RelationMappings { get; set; } = new();

    /// <summary>
    /// Appends to what is already there, so passing the same mappings twice stores them twice; a
    /// null array makes AddRange throw.
    /// </summary>
    public void AddRelationMapping(IShopObjectApprovalRelationMapping[] relationMappings)
    {
        RelationMappings.AddRange(relationMappings);
    }
}
