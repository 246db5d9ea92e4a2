/*
 * Holds the response of the priceListFixedPricesDelete mutation. The container passes the
 * payload's user errors out through the base override. The payload reports the variant ids whose
 * fixed prices were removed.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

public class PriceListFixedPricesDeleteDto : BaseMutationContainerDto
{
    [JsonPropertyName("priceListFixedPricesDelete")]
    public PriceListFixedPricesDeletePayload? PriceListFixedPricesDelete { get; set; }

    /// <summary>
    /// Yields null when no payload was deserialized.
    /// </summary>
    public override UserError[]? UserErrors => PriceListFixedPricesDelete?.UserErrors;
}

public class PriceListFixedPricesDeletePayload : BaseMutationDto
{
    [JsonPropertyName("deletedFixedPriceVariantIds")]
    public List<string>? DeletedFixedPriceVariantIds { get; set; }
}
