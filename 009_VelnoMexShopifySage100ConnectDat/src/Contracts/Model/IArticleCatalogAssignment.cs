namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

/// <summary>
/// One variation's membership in one catalog.
/// </summary>
public interface IArticleCatalogAssignment
{
    int Mandant { get; set; }
    string Artikelnummer { get; set; }
    int AuspraegungId { get; set; }
    int CatalogId { get; set; }
}
