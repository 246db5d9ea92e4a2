/*
 * The markets as the market query reads them, a market's regions, and the answers of marketCreate
 * and marketUpdate.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;

/// <summary>
/// The market query's answer: the markets connection, with one node per market under each edge.
/// </summary>
public class MarketExportDto
{
    public MarketConnectionDto? Markets { get; init; }
}

public class MarketConnectionDto
{
    /// <summary>
    /// Edges hold the markets of one page, and PageInfo tells whether a further page can be
    /// requested.
    /// </summary>
    public List<MarketEdgeDto>? Edges { get; init; }
    public PageInfo? PageInfo { get; init; }
}

public class MarketEdgeDto
{
    public MarketNodeDto? Node { get; init; }
}

public class MarketNodeDto
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public string? Handle { get; init; }
    public string? Status { get; init; }
}

/// <summary>
/// A market's regions are read through three levels (market, regions, nodes), so each level can be
/// null when the response leaves it out.
/// </summary>
public class MarketRegionsDto
{
    public MarketRegionsMarketDto? Market { get; init; }
}

public class MarketRegionsMarketDto
{
    public MarketRegionConnectionDto? Regions { get; init; }
}

public class MarketRegionConnectionDto
{
    public MarketRegionNode[]? Nodes { get; init; }
}

public class MarketRegionNode
{
    public string? Id { get; init; }

    /// <summary>
    /// The country code; only a country region carries one.
    /// </summary>
    public string? Code { get; init; }
}

public class MarketCreateDto : BaseMutationContainerDto
{
    public MarketPayloadDto? MarketCreate { get; init; }

    /// <summary>
    /// This is null both when the payload is missing and when it has no user errors, because the
    /// read goes through the null-conditional operator.
    /// </summary>
    public override UserError[]? UserErrors => MarketCreate?.UserErrors;
}

public class MarketUpdateDto : BaseMutationContainerDto
{
    public MarketPayloadDto? MarketUpdate { get; init; }

    public override UserError[]? UserErrors => MarketUpdate?.UserErrors;
}

public class MarketPayloadDto : BaseMutationDto
{
    /// <summary>
    /// The created or updated market comes back in the same node shape the market query uses.
    /// </summary>
    public MarketNodeDto? Market { get; init; }
}
