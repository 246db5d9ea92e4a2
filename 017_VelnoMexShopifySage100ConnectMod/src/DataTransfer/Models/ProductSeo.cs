/*
 * Maps ERP SEO rows from the SC_vwData_ProductSeo view through data-annotation table and column
 * attributes; two properties use column names different from their own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

[Table("SC_vwData_ProductSeo")]
public class ProductSeo : IErpEntity
{
    /// <summary>
    /// Title reads column Bezeichnung1, and Description reads column Langtext.
    /// </summary>
    [Column("Bezeichnung1")]
    public required string Title { get; set; }
    [Column("Langtext")]
    public required string Description { get; set; }
    [Column("ShopId")]
    public short ShopId { get; init; }
    [Column("ShopifyId")]
    public string? ShopifyId { get; init; }
}
