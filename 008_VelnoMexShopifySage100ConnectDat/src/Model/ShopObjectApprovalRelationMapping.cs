/*
 * Holds one pair of column names, ObjectColumn and RelatedToColumn, read from the DataRow columns
 * of the same names through ConversionHelper.ToString when the mapping is constructed.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using System.Data;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public class ShopObjectApprovalRelationMapping : IShopObjectApprovalRelationMapping
{
    public ShopObjectApprovalRelationMapping(DataRow row)
    {
        ObjectColumn = ConversionHelper.ToString(row["ObjectColumn"]);
        RelatedToColumn = ConversionHelper.ToString(row["RelatedToColumn"]);
    }

    public string ObjectColumn { get; set; }
    public string RelatedToColumn { get; set; }
}
