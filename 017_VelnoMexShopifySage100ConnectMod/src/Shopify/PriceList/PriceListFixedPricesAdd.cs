/*
 * Holds the response of the priceListFixedPricesAdd mutation. The container keeps the payload
 * under its JSON key and passes the payload's user errors out through the base UserErrors
 * override. The payload lists each accepted price by its variant.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

public class PriceListFixedPricesAddDto : BaseMutationContainerDto
{
    [JsonPropertyName("priceListFixedPricesAdd")]
    public PriceListFixedPricesAddPayload? PriceListFixedPricesAdd { get; set; }

    /// <summary>
    /// Yields null instead of throwing when the payload field was absent from the response.
    /// </summary>
    public override UserError[]? UserErrors => PriceListFixedPricesAdd?.UserErrors;
}

public class PriceListFixedPricesAddPayload : BaseMutationDto
{
    [JsonPropertyName("prices")]
    public List<PriceListAcceptedPrice>? Prices { get; init; }
}

public class PriceListAcceptedPrice
{
    [JsonPropertyName("variant")]
    public PriceListAcceptedVariant? Variant { get; init; }
}

public class PriceListAcceptedVariant : BaseDto;
