/*
 * A plain row model with settable columns; Artikelnummer starts as an empty string rather than
 * null, the other columns as 0.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

/// <summary>
/// One row of <c>SC_Config_ArticleCatalog</c>.
/// </summary>
public class ArticleCatalogAssignment : IArticleCatalogAssignment
{
    public int Mandant { get; set; }
    public string Artikelnummer { get; set; } = string.Empty;
    public int AuspraegungId { get; set; }
    public int CatalogId { get; set; }
}
