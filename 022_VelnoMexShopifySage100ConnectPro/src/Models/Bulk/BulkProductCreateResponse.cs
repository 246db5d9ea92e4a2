/*
 * Reads the result of a bulk product create. The response's data lands in ProductCreate. Success,
 * the error text and the base Product accessor are all derived from that container, so the bulk
 * processors can read it like any other product response.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public class BulkProductCreateResponse : BaseProductResponse, IBulkOperationModel
{
    public ProductContainer ProductCreate { get; init; }

    public string ModelName => "Product";

    /// <summary>
    /// Success needs a container and no user errors. A response that parsed but carries errors is
    /// false here while DeserializedSuccess is still true.
    /// </summary>
    public bool Success => ProductCreate != null && ProductCreate.UserErrors.IsNullOrEmpty();

    public bool DeserializedSuccess => ProductCreate != null;

    /// <summary>
    /// Returns null when there is nothing to report. Otherwise it joins each error's ToString with
    /// ", ", so errors "A" and "B" give "A, B".
    /// </summary>
    public string GetErrorMessages() =>
        ProductCreate == null || ProductCreate.UserErrors.IsNullOrEmpty()
            ? null
            : string.Join(", ", ProductCreate.UserErrors.Select(x => x.ToString()));

    /// <summary>
    /// Exposes the create container under the shared base name so common code can reach the product
    /// without knowing the mutation.
    /// </summary>
    public override ProductContainer Product => ProductCreate;
}
