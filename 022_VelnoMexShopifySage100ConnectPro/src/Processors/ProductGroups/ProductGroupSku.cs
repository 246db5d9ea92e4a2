using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ProductGroups;

/// <summary>
/// Resolves the connector SKU that an upstream application sends on a product group
/// variant back to the member it stands for.
/// </summary>
/// <remarks>
/// The connector SKU of a member variant is the Artikelnummer joined to its
/// article-variation id as <c>"&lt;Artikelnummer&gt;;&lt;AuspraegungId&gt;"</c>.
/// Only this shape is recognised.
/// </remarks>
internal static class ProductGroupSku
{
    /// <summary>
    /// Connector SKUs come as two parts joined by this character.
    /// </summary>
    private const char Separator = ';';

    /// <summary>
    /// Parses a connector SKU into the primary key of the member variant it stands for.
    /// </summary>
    /// <param name="sku">The SKU the upstream application sent on an order line.</param>
    /// <param name="mandant">The mandant the key is resolved for.</param>
    /// <param name="memberKey">
    /// When this method returns <see langword="true"/>, the primary key of the member
    /// variant; otherwise, an empty key.
    /// </param>
    /// <returns>
    /// <see langword="true"/> when the SKU follows the connector's member-variant
    /// pattern; otherwise, <see langword="false"/>.
    /// </returns>
    internal static bool TryResolveMemberKey(string? sku, object? mandant, out ErpPrimaryKey memberKey)
    {
        memberKey = new ErpPrimaryKey();

        if (string.IsNullOrWhiteSpace(sku))
        {
            return false;
        }

        var parts = sku.Split(Separator);
        if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]))
        {
            return false;
        }

        if (!int.TryParse(parts[1], out var variationId))
        {
            return false;
        }

        memberKey = new ErpPrimaryKey
        {
            ["Artikelnummer"] = parts[0],
            ["AuspraegungId"] = variationId,
            ["Mandant"] = mandant
        };
        return true;
    }
}
