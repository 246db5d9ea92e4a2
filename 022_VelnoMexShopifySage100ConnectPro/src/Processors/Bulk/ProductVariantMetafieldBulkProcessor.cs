using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

/// <summary>
/// Bulk-processes <see cref="DataTransfer.Models.ProductVariantMetafield"/>
/// change requests with a single upsert query per batch.
/// </summary>
internal class ProductVariantMetafieldBulkProcessor : BaseMetafieldBulkProcessor
{
    /// <inheritdoc />
    public ProductVariantMetafieldBulkProcessor(
        IDataTransferModule dataTransferModule,
        IChangeRequestResponseHandler changeRequestResponseHandler)
        : base(dataTransferModule, changeRequestResponseHandler)
    {
    }

    /// <inheritdoc />
    protected override string ModelName => nameof(Model.Sdk.Erp.Metafield.ProductVariantMetafield);

    /// <inheritdoc />
    protected override string DefinitionAdminPath =>
        "Einstellungen > Benutzerdefinierte Daten > Varianten";
}
