/*
 * Holds the response of the publicationCreate mutation. The created publication comes back as a
 * reference holding only what BaseDto defines, and the container exposes the payload's user errors
 * through its UserErrors override.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Publication;

public class PublicationCreateDto : BaseMutationContainerDto
{
    [JsonPropertyName("publicationCreate")]
    public PublicationCreatePayload? PublicationCreate { get; set; }
    public override UserError[]? UserErrors => PublicationCreate?.UserErrors;
}

public class PublicationCreatePayload : BaseMutationDto
{
    [JsonPropertyName("publication")]
    public PublicationCreateRef? Publication { get; set; }
}

public class PublicationCreateRef : BaseDto;
