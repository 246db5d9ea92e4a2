/*
 * The inputs of productBundleCreate/productBundleUpdate, their answers, the bundle operation that
 * is polled afterwards, and the component products with their options and variants.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;

/// <summary>
/// Input for creating a bundle: a title plus the component products that make it up.
/// </summary>
public class ProductBundleCreateInput
{
    public string? Title { get; init; }
    public ProductBundleComponentInput[]? Components { get; init; }
}

public class ProductBundleUpdateInput
{
    /// <summary>
    /// Identifies which existing bundle product the update applies to.
    /// </summary>
    public string? ProductId { get; init; }

    /// <summary>
    /// Null leaves the title unchanged (null is not sent).
    /// </summary>
    public string? Title { get; init; }

    public ProductBundleComponentInput[]? Components { get; init; }
}

public class ProductBundleComponentInput
{
    public string? ProductId { get; init; }
    /// <summary>
    /// Units of this component product per bundle.
    /// </summary>
    public int Quantity { get; init; }
    public ProductBundleComponentOptionSelectionInput[]? OptionSelections { get; init; }
}

public class ProductBundleComponentOptionSelectionInput
{
    public string? ComponentOptionId { get; init; }
    public string? Name { get; init; }
    public string[]? Values { get; init; }
}

public class ProductBundleCreateContainerDto : BaseMutationContainerDto
{
    public ProductBundleMutationPayloadDto? ProductBundleCreate { get; init; }

    /// <summary>
    /// The container forwards the payload's user errors, which are null when the payload itself is
    /// missing; the update container below does the same.
    /// </summary>
    public override UserError[]? UserErrors => ProductBundleCreate?.UserErrors;
}

public class ProductBundleUpdateContainerDto : BaseMutationContainerDto
{
    public ProductBundleMutationPayloadDto? ProductBundleUpdate { get; init; }

    public override UserError[]? UserErrors => ProductBundleUpdate?.UserErrors;
}

public class ProductBundleMutationPayloadDto : BaseMutationDto
{
    /// <summary>
    /// Create and update share this payload, so both hand back the same operation shape.
    /// </summary>
    public ProductBundleOperationDto? ProductBundleOperation { get; init; }
}

public class ProductOperationContainerDto
{
    /// <summary>
    /// Answer of the operation poll, in the same operation shape the mutation payload carries.
    /// </summary>
    public ProductBundleOperationDto? ProductOperation { get; init; }
}

public class ProductBundleOperationDto
{
    public string? Id { get; init; }
    public string? Status { get; init; }
    /// <summary>
    /// The resulting product reference, with each variant's id, SKU and inventory item id.
    /// </summary>
    public ProductReferenceDto? Product { get; init; }
    public UserError[]? UserErrors { get; init; }
}

public class ProductReferenceDto
{
    public string? Id { get; init; }
    public NodeList<ProductReferenceVariantDto>? Variants { get; init; }
}

public class ProductReferenceVariantDto
{
    public string? Id { get; init; }
    public string? Sku { get; init; }
    public BaseDto? InventoryItem { get; init; }
}

public class ComponentProductOptionsContainerDto
{
    /// <summary>
    /// Component products as read back, each with its options and a variant connection that carries
    /// PageInfo for further paging.
    /// </summary>
    public ComponentProductDto[]? Nodes { get; init; }
}

public class ComponentProductDto
{
    public string? Id { get; init; }
    public ComponentProductOptionDto[]? Options { get; init; }
    public ComponentVariantConnectionDto? Variants { get; init; }
}

public class ComponentProductOptionDto
{
    public string? Id { get; init; }
    public string? Name { get; init; }
}

public class ComponentVariantConnectionDto
{
    public ComponentVariantDto[]? Nodes { get; init; }
    /// <summary>
    /// HasNextPage and EndCursor let further variant pages be requested; ComponentVariantPageDto
    /// wraps this same connection under a product.
    /// </summary>
    public PageInfo? PageInfo { get; init; }
}

public class ComponentVariantDto
{
    public string? Sku { get; init; }
    /// <summary>
    /// Option name and value pairs that tie this SKU to one combination of the product's options.
    /// </summary>
    public SelectedOptionDto[]? SelectedOptions { get; init; }
}

public class SelectedOptionDto
{
    public string? Name { get; init; }
    public string? Value { get; init; }
}

public class ComponentVariantPageDto
{
    public ComponentVariantPageProductDto? Product { get; init; }
}

public class ComponentVariantPageProductDto
{
    public ComponentVariantConnectionDto? Variants { get; init; }
}
