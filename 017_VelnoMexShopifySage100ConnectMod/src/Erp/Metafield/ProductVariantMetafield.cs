using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

[Table("SC_vwData_ProductVariantMetafield")]
public class ProductVariantMetafield : ShopifyBaseModel, IErpEntity, IMetafieldRow
{
    [Column("Artikelnummer")] public required string ArticleNumber { get; init; }

    [Column("Mandant")] public int Mandant { get; init; }

    // part of the sage key generation; because the key will be unique we don't need the shop here
    [Column("AuspraegungId")] public int VariationId { get; init; }

    // Shopify id of the Variant the metafields should be appended to, respectively ""
    [Column("VariantId")] public string? VariantId { get; init; }

    // data base handling: is this a row to represent a group idetifier - we will not store metadata this way & this row binds group-id metadata info (must be set up manually)
    [Column("IsVariantBaseRow"), JsonLineIgnore] public bool IsVariantBaseRow { get; init; }

    // metafield namespaces / keys managed for this Variant
    [Column("Namespace")] public required string Namespace { get; init; }
    [Column("MetafieldKey")] public required string MetafieldKey { get; init; }

    [Column("Value")] public string? Value { get; init; }

    // row hash for change detection
    [ColumnIgnore] [JsonLineIgnore] public string? ShopifyId => Id;

    [ColumnIgnore] [JsonLineIgnore] public string? OwnerId => VariantId;
    [ColumnIgnore] [JsonLineIgnore] public string? OwnerDescription => $"{ArticleNumber};{VariationId}";
}
