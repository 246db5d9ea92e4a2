using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// Turns the rows of one owner's metafield slice from
/// <c>VW_Shopify_Product_Metafields</c> into a single
/// <see cref="MetafieldContainer"/>, checking each value's syntax against the
/// <c>ValueType</c> the catalogue carries for it.
/// </summary>
/// <remarks>
/// A row whose address is not catalogued, a row repeating an address, and a row whose
/// catalogued type the connector does not support are rejected. An empty value marks its
/// address for removal. A non-empty value is checked against its type; a malformed one is
/// rejected and never reaches Shopify.
/// </remarks>
internal static class MetafieldAssembler
{
    /// <summary>
    /// Separates namespace and key when a row's address is looked up in the catalogue and
    /// when duplicates are detected.
    /// </summary>
    private const char AddressSeparator = '\0';

    /// <summary>
    /// Assembles one owner's metafield container from its rows.
    /// </summary>
    /// <param name="rows">
    /// The rows of one owner's slice, in the order the view returned them. They share
    /// mandant, number, owner id, and shop id; callers must not pass mixed slices.
    /// </param>
    /// <param name="catalogue">
    /// The read model of <c>SC_Config_MetafieldMappings</c>. Should two entries share an
    /// address, the first one wins.
    /// </param>
    /// <returns>
    /// The container. Every defect travels in it as a rejection reason, so the caller can
    /// report it.
    /// </returns>
    public static MetafieldContainer Assemble(IReadOnlyList<IMetafieldRow> rows, IReadOnlyList<MetafieldMapping> catalogue)
    {
        var head = rows[0];
        var catalogueIndex = BuildCatalogueIndex(catalogue);
        var values = new List<MetafieldValue>(rows.Count);
        var rejections = new List<string>();
        var cleared = new List<MetafieldAddress>(rows.Count);
        var seenRows = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in rows)
        {
            // Trimmed before the catalogue lookup and the duplicate detection, so that
            // surrounding blanks cannot slip past either of them.
            var metafieldNamespace = row.Namespace?.Trim() ?? string.Empty;
            var key = row.MetafieldKey?.Trim() ?? string.Empty;
            var address = BuildAddress(metafieldNamespace, key);

            if (!catalogueIndex.TryGetValue(address, out var mapping))
            {
                rejections.Add($"The view offers the metafield '{metafieldNamespace}.{key}', which is not catalogued in SC_Config_MetafieldMappings. Left through, a mistyped key would settle in the shop as a metafield of its own while the intended one stayed empty unnoticed.");
                continue;
            }

            if (!seenRows.Add(address))
            {
                // Several rows of the view for one address. Nothing here can decide which
                // value is the right one, so the duplicate is reported instead.
                rejections.Add($"The view returns the metafield '{mapping.Namespace}.{mapping.MetafieldKey}' more than once for this owner. Which value is the right one cannot be decided here, and picking one would write a value nobody chose.");
                continue;
            }

            if (!ShopifyMetafieldTypes.IsSupported(mapping.ValueType))
            {
                // A type the connector does not support cannot be checked before sending,
                // so it is rejected here rather than left to Shopify's validation.
                rejections.Add($"The metafield '{mapping.Namespace}.{mapping.MetafieldKey}' is catalogued as type '{mapping.ValueType}', which the connector does not offer and cannot check before sending. Correct the row in SC_Config_MetafieldMappings, where the type is a dropdown.");
                continue;
            }

            if (string.IsNullOrWhiteSpace(row.Value))
            {
                // The slot's source is cleared; a value still sitting on the owner would
                // keep exporting what the source no longer holds, so the owner is told
                // to delete it.
                cleared.Add(new MetafieldAddress(mapping.Namespace, mapping.MetafieldKey));
                continue;
            }

            var value = row.Value.Trim();
            var syntaxViolation = MetafieldValueValidator.Validate(mapping.ValueType, value);
            if (syntaxViolation is not null)
            {
                // The value is dropped, not passed along, and the reason is reported.
                rejections.Add($"Metafield '{mapping.Namespace}.{mapping.MetafieldKey}': {syntaxViolation}");
                continue;
            }

            values.Add(new MetafieldValue(mapping.Namespace, mapping.MetafieldKey, mapping.ValueType, value));
        }

        return new MetafieldContainer
        {
            ArticleNumber = head.ArticleNumber,
            Mandant = head.Mandant,
            ShopId = head.ShopId,
            OwnerId = head.OwnerId,
            OwnerDescription = head.OwnerDescription,
            Values = values,
            RemovedKeys = cleared,
            RejectionReasons = rejections
        };
    }

    private static Dictionary<string, MetafieldMapping> BuildCatalogueIndex(IReadOnlyList<MetafieldMapping> catalogue)
    {
        var index = new Dictionary<string, MetafieldMapping>(StringComparer.OrdinalIgnoreCase);
        foreach (var mapping in catalogue)
        {
            index.TryAdd(BuildAddress(mapping.Namespace, mapping.MetafieldKey), mapping);
        }

        return index;
    }

    private static string BuildAddress(string metafieldNamespace, string key) => $"{metafieldNamespace}{AddressSeparator}{key}";
}
