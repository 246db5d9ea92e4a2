using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups
{
    /// <summary>
    /// Ein Kandidat der Produktgruppen-Auswahl: eine Artikelnummer mit ihrer Bezeichnung und
    /// einem Flag, ob zu dem Artikel schon ein eigenes Produkt existiert.
    /// </summary>
    public sealed record ProductGroupCandidateRow(string Artikelnummer, string Bezeichnung, bool HasOwnProduct);

    /// <summary>
    /// Kandidatenseite der Produktgruppen-Auswahl: <see cref="Total"/> ist die ungekuerzte
    /// Trefferzahl vor der Seitengrenze (der <see cref="Items"/>-Kuerzung).
    /// </summary>
    public sealed record ProductGroupCandidatePage(IReadOnlyList<ProductGroupCandidateRow> Items, int Total);
}
