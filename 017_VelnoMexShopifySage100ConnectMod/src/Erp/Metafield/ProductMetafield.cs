using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

[Table("SC_vwData_ProductMetafield")]
public class ProductMetafield : ShopifyBaseModel, IErpEntity, IMetafieldRow
{
    [Column("Artikelnummer")] public required string ArticleNumber { get; init; }

    [Column("Mandant")] public int Mandant { get; init; }

    // Shopify id of the Product the metafields should be appended to
    [Column("ProductId")] public string? ProductId { get; init; }

    // metafield namespaces / keys managed for this Product
    [Column("Namespace")] public required string Namespace { get; init; }
    [Column("MetafieldKey")] public required string MetafieldKey { get; init; }

    [Column("Value")] public string? Value { get; init; }

    // row hash for change detection
    [ColumnIgnore] [JsonLineIgnore] public string? ShopifyId => Id;

    // only relevant & needed property by change detection
    [ColumnIgnore] [JsonLineIgnore] public string? OwnerId => ProductId;
    [ColumnIgnore] [JsonLineIgnore] public string? OwnerDescription => ArticleNumber;
}
