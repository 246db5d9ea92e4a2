/*
 * Holds the responses of the publishablePublish and publishableUnpublish mutations. Both
 * containers share one payload type that adds nothing to its base and differ only in JSON key.
 * Each passes out that payload's user errors, or null when it is absent.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Publication;

public class PublishablePublishDto : BaseMutationContainerDto
{
    [JsonPropertyName("publishablePublish")]
    public PublishablePayload? PublishablePublish { get; set; }

    public override UserError[]? UserErrors => PublishablePublish?.UserErrors;
}

public class PublishableUnpublishDto : BaseMutationContainerDto
{
    [JsonPropertyName("publishableUnpublish")]
    public PublishablePayload? PublishableUnpublish { get; set; }

    public override UserError[]? UserErrors => PublishableUnpublish?.UserErrors;
}

public class PublishablePayload : BaseMutationDto;
