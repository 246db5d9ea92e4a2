/*
 * Holds the response of the productUpdate mutation. The payload adds nothing to its base, so its
 * user errors are what the container passes out through the override.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;

public class ProductUpdateContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("productUpdate")]
    public ProductUpdatePayloadDto? ProductUpdate { get; init; }

    public override UserError[]? UserErrors => ProductUpdate?.UserErrors;
}

public class ProductUpdatePayloadDto : BaseMutationDto
{
}
