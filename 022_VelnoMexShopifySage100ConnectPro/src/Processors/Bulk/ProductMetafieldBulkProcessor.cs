using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

/// <summary>
/// Bulk-processes <see cref="DataTransfer.Models.ProductMetafield"/>
/// change requests with a single upsert query per batch.
/// </summary>
internal class ProductMetafieldBulkProcessor : BaseMetafieldBulkProcessor
{
    /// <inheritdoc />
    public ProductMetafieldBulkProcessor(
        IDataTransferModule dataTransferModule,
        IChangeRequestResponseHandler changeRequestResponseHandler)
        : base(dataTransferModule, changeRequestResponseHandler)
    {
    }

    /// <inheritdoc />
    protected override string ModelName => nameof(Model.Sdk.Erp.Metafield.ProductMetafield);

    /// <inheritdoc />
    protected override string DefinitionAdminPath =>
        "Einstellungen > Benutzerdefinierte Daten > Produkte";
}
