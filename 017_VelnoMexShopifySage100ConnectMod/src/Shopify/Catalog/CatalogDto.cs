/*
 * The market catalogs as the catalog query reads them, and the answers of catalogCreate and
 * catalogUpdate.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;

/// <summary>
/// Root of the catalog query answer. Catalogs arrive as a connection of edges, with PageInfo for
/// paging.
/// </summary>
public class CatalogExportDto
{
    public CatalogConnectionDto? Catalogs { get; init; }
}

public class CatalogConnectionDto
{
    public List<CatalogEdgeDto>? Edges { get; init; }
    public PageInfo? PageInfo { get; init; }
}

public class CatalogEdgeDto
{
    public CatalogNodeDto? Node { get; init; }
}

public class CatalogNodeDto
{
    public string? Id { get; init; }
    public string? Title { get; init; }
    public string? Status { get; init; }
    public CatalogPriceListDto? PriceList { get; init; }
    public BaseDto? Publication { get; init; }
    /// <summary>
    /// Markets, publication and price list are references reduced to ids; the price list also
    /// carries its currency.
    /// </summary>
    public NodeList<BaseDto>? Markets { get; init; }
}

public class CatalogPriceListDto
{
    public string? Id { get; init; }
    public string? Currency { get; init; }
}

public class CatalogCreateDto : BaseMutationContainerDto
{
    public CatalogPayloadDto? CatalogCreate { get; init; }

    /// <summary>
    /// Create and update answers share CatalogPayloadDto, and each container forwards its user
    /// errors, which are null without a payload.
    /// </summary>
    public override UserError[]? UserErrors => CatalogCreate?.UserErrors;
}

public class CatalogUpdateDto : BaseMutationContainerDto
{
    public CatalogPayloadDto? CatalogUpdate { get; init; }

    public override UserError[]? UserErrors => CatalogUpdate?.UserErrors;
}

public class CatalogPayloadDto : BaseMutationDto
{
    /// <summary>
    /// Only the id of the created or updated catalog is read back.
    /// </summary>
    public BaseDto? Catalog { get; init; }
}
