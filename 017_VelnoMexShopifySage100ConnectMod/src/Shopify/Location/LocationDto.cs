/*
 * The input of locationAdd, its answer, and the locations query.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;

/// <summary>
/// The LocationAddInput of a new location.
/// </summary>
public record LocationCreateVariables
{
    public string? Name { get; init; }

    /// <summary>
    /// The address uses its own variables type, because ShopifyLocationDetails carries no address.
    /// </summary>
    public LocationCreateAddressVariables? Address { get; init; }
}

public class LocationCreateDto : BaseMutationContainerDto
{
    public LocationAddPayload? LocationAdd { get; init; }

    /// <summary>
    /// User errors come from the locationAdd payload and are null when the payload is missing.
    /// </summary>
    public override UserError[]? UserErrors => LocationAdd?.UserErrors;
}

public class LocationAddPayload : BaseMutationDto
{
    /// <summary>
    /// The created location, in the same shape that the locations query returns.
    /// </summary>
    public ShopifyLocationDetails? Location { get; init; }
}

public class LocationQueryDto
{
    public LocationConnectionDto? Locations { get; init; }
}

public class LocationConnectionDto
{
    /// <summary>
    /// These edges carry no PageInfo, so this shape cannot tell whether more locations follow.
    /// </summary>
    public LocationEdgeDto[]? Edges { get; init; }
}

public class LocationEdgeDto
{
    public ShopifyLocationDetails? Node { get; init; }
}

public class ShopifyLocationDetails
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public bool IsActive { get; init; }
}
