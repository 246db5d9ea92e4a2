/*
 * Holds the response of the priceListCreate mutation. The new price list comes back as a reference
 * holding only what BaseDto defines, and user errors are passed out from the payload.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

public class PriceListCreateDto : BaseMutationContainerDto
{
    [JsonPropertyName("priceListCreate")]
    public PriceListCreatePayload? PriceListCreate { get; set; }

    public override UserError[]? UserErrors => PriceListCreate?.UserErrors;
}

public class PriceListCreatePayload : BaseMutationDto
{
    [JsonPropertyName("priceList")]
    public PriceListCreateRef? PriceList { get; set; }
}

public class PriceListCreateRef : BaseDto;
