using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;
using System;
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// Turns the recordset of a metafield request into the container that is sent to the shop.
/// </summary>
/// <remarks>
/// The step validates against the catalogue it is handed rather than looking one up, so it needs
/// neither the database nor a logging context.
///
/// A value is checked against its catalogued type, because the Admin API rejects a malformed value
/// for the type it is stored as. A row that is skipped is reported with a reason.
/// </remarks>
internal static class ProductMetafieldAssembler
{
    /// <summary>
    /// The separator inside an address.
    /// It cannot occur in a namespace or in a key, so no pair of values can render as the same address.
    /// </summary>
    private const char AddressSeparator = '\0';

    /// <summary>Builds the container one view recordset stands for.</summary>
    /// <param name="rows">The recordset of the request.</param>
    /// <param name="catalogue">The catalogue the names in it are resolved against.</param>
    public static ProductMetafieldContainer Assemble(
      IReadOnlyList<ProductMetafield> rows,
      IReadOnlyList<MetafieldMapping> catalogue)
    {
        // The request addresses one article, so the header values are the same in every row.
        ProductMetafield header = rows[0];

        Dictionary<string, MetafieldMapping> byAddress = BuildCatalogueIndex(catalogue);

        List<ProductMetafieldValue> values = new List<ProductMetafieldValue>(rows.Count);
        List<ProductMetafieldKey> removedKeys = new List<ProductMetafieldKey>(rows.Count);
        List<string> rejectionReasons = new List<string>();
        HashSet<string> seenAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, ProductMetafieldValue> valueByAddress = new Dictionary<string, ProductMetafieldValue>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, ProductMetafieldKey> removedKeyByAddress = new Dictionary<string, ProductMetafieldKey>(StringComparer.OrdinalIgnoreCase);

        foreach (ProductMetafield row in rows)
        {
            string metafieldNamespace = row.Namespace?.Trim() ?? string.Empty;
            string key = row.MetafieldKey?.Trim() ?? string.Empty;
            string address = BuildAddress(metafieldNamespace, key);

            // What the view reports outside the catalogue cannot be decided here.
            if (!byAddress.TryGetValue(address, out MetafieldMapping? mapping))
            {
                rejectionReasons.Add(
                  $"The view offers the metafield '{metafieldNamespace}.{key}', which is not catalogued in " +
                  "SC_Config_MetafieldMappings. Left through, a mistyped key would settle in the shop as a metafield of its own while the intended one stayed empty unnoticed.");
                continue;
            }

            // The Admin API receives a list, and a doubled key is not deduplicated on the way.
            // Returned more than once, it would be written twice, so what arrives last would end in
            // the shop, on nothing more than the chance of a sorted stream.
            if (!seenAddresses.Add(address))
            {
                if (valueByAddress.Remove(address, out var firstValue))
                {
                    values.Remove(firstValue);
                }

                if (removedKeyByAddress.Remove(address, out var firstKey))
                {
                    removedKeys.Remove(firstKey);
                }

                rejectionReasons.Add(
                  $"The view returns the metafield '{mapping.Namespace}.{mapping.MetafieldKey}' more than " +
                  "once for this article. Which value is the right one cannot be decided here, and picking one would write a value nobody chose.");
                continue;
            }

            // A type the connector does not offer has no chance of being checked before sending,
            // so it is not sent.
            if (!ShopifyMetafieldTypes.IsSupported(mapping.ValueType))
            {
                rejectionReasons.Add(
                  $"The metafield '{mapping.Namespace}.{mapping.MetafieldKey}' is catalogued as type " +
                  $"'{mapping.ValueType}', which the connector does not offer and cannot check before " +
                  "sending. Correct the row in SC_Config_MetafieldMappings, where the type is a dropdown.");
                continue;
            }

            // An empty value marks the metafield as removed.
            if (string.IsNullOrWhiteSpace(row.Value))
            {
                ProductMetafieldKey removedKey = new ProductMetafieldKey(mapping.Namespace, mapping.MetafieldKey);
                removedKeys.Add(removedKey);
                removedKeyByAddress[address] = removedKey;
                continue;
            }

            string id = row.Value.Trim();

            // Wrong against the catalogued type, and the Admin API would decline the request
            // with it, so it is reported instead of sent.
            string? problem = MetafieldValueValidator.Validate(mapping.ValueType, id);
            if (problem != null)
            {
                rejectionReasons.Add($"Metafield '{mapping.Namespace}.{mapping.MetafieldKey}': {problem}");
                continue;
            }

            // The namespace, the key and the type come from the connector's own catalogue, not off the wire.
            ProductMetafieldValue value = new ProductMetafieldValue(mapping.Namespace, mapping.MetafieldKey, mapping.ValueType, id);
            values.Add(value);
            valueByAddress[address] = value;
        }

        return new ProductMetafieldContainer
        {
            ArticleNumber = header.ArticleNumber,
            Mandant = header.Mandant,
            ShopId = header.ShopId,
            ProductId = header.ProductId,
            Values = values,
            RemovedKeys = removedKeys,
            RejectionReasons = rejectionReasons
        };
    }

    private static Dictionary<string, MetafieldMapping> BuildCatalogueIndex(IReadOnlyList<MetafieldMapping> catalogue)
    {
        Dictionary<string, MetafieldMapping> byAddress = new Dictionary<string, MetafieldMapping>(StringComparer.OrdinalIgnoreCase);

        foreach (MetafieldMapping mapping in catalogue)
        {
            // Two rows at one address is already a flaw in the catalogue.
            // The first one stays.
            byAddress.TryAdd(BuildAddress(mapping.Namespace, mapping.MetafieldKey), mapping);
        }

        return byAddress;
    }

    private static string BuildAddress(string metafieldNamespace, string key) => $"{metafieldNamespace}{AddressSeparator}{key}";
}
