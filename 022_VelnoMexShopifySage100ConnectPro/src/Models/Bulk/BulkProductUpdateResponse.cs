/*
 * Reads the result of a bulk product update. The data sits in ProductUpdate. Success, error text
 * and the base Product accessor all derive from that one container, mirroring the create response.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public class BulkProductUpdateResponse : BaseProductResponse, IBulkOperationModel
{
    public string ModelName => "Product";

    /// <summary>
    /// True only when the container exists and holds no user errors. Parsing alone is reported
    /// separately by DeserializedSuccess.
    /// </summary>
    public bool Success => ProductUpdate != null && ProductUpdate.UserErrors.IsNullOrEmpty();

    public bool DeserializedSuccess => ProductUpdate != null;

    public ProductContainer ProductUpdate { get; set; }

    /// <summary>
    /// Yields null when there are no errors. With errors "A" and "B" it returns "A, B", built from
    /// each error's ToString.
    /// </summary>
    public string GetErrorMessages() =>
        ProductUpdate == null || ProductUpdate.UserErrors.IsNullOrEmpty()
            ? null
            : string.Join(", ", ProductUpdate.UserErrors.Select(x => x.ToString()));

    /// <summary>
    /// Maps the update container onto the base accessor that shared product-handling code reads.
    /// </summary>
    public override ProductContainer Product => ProductUpdate;
}
