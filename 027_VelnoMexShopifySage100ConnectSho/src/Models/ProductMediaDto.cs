/*
 * The answers of the product media mutations and the media query. Their errors arrive as
 * mediaUserErrors.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Models;

/// <summary>
/// Base of every product media payload. It maps the answer's mediaUserErrors field onto UserErrors.
/// </summary>
public abstract class ProductMediaPayloadDto
{
    [JsonPropertyName("mediaUserErrors")]
    public UserError[]? UserErrors { get; init; }
}

/// <summary>
/// Wraps the productDeleteMedia answer. UserErrors forwards the payload's errors and is null when
/// the payload is absent.
/// </summary>
public class DeleteProductMediaContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("productDeleteMedia")]
    public DeleteProductMediaDto? DeleteProductMedia { get; init; }

    public override UserError[]? UserErrors => DeleteProductMedia?.UserErrors;
}

public class DeleteProductMediaDto : ProductMediaPayloadDto
{
    /// <summary>
    /// The ids the shop reports as deleted.
    /// </summary>
    public string[]? DeletedMediaIds { get; init; }
}

public class CreateProductMediaContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("productCreateMedia")]
    public ProductMediaListPayloadDto? CreateProductMedia { get; init; }

    public override UserError[]? UserErrors => CreateProductMedia?.UserErrors;
}

public class UpdateProductMediaContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("productUpdateMedia")]
    public ProductMediaListPayloadDto? UpdateProductMedia { get; init; }

    public override UserError[]? UserErrors => UpdateProductMedia?.UserErrors;
}

/// <summary>
/// Payload shared by the create and update mutations: the media they return plus the errors from
/// the base.
/// </summary>
public class ProductMediaListPayloadDto : ProductMediaPayloadDto
{
    public ProductMediumDto[]? Media { get; init; }
}

public class ReorderProductMediaContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("productReorderMedia")]
    public ReorderProductMediaDto? ReorderProductMedia { get; init; }

    public override UserError[]? UserErrors => ReorderProductMedia?.UserErrors;
}

/// <summary>
/// Reordering answers with a job rather than with the media.
/// </summary>
public class ReorderProductMediaDto : ProductMediaPayloadDto
{
    public JobDto? Job { get; init; }
}

/// <summary>
/// Shape of the media query answer: product, then media, then nodes. Every level is nullable, so a
/// missing product yields no nodes.
/// </summary>
public class ProductMediaListDto
{
    public ProductMediaProductDto? Product { get; init; }
}

public class ProductMediaProductDto
{
    public ProductMediaConnectionDto? Media { get; init; }
}

public class ProductMediaConnectionDto
{
    public ProductMediumDto[]? Nodes { get; init; }
}
