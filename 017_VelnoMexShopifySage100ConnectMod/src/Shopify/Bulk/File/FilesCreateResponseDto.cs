/*
 * Wraps the "fileCreate" payload and forwards its UserErrors, null when that payload is absent, to
 * the inherited GetUserMessages.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FilesCreateResponseDto : BaseMutationContainerDto
{

    [JsonPropertyName("fileCreate")]
    public FilesCreateDto FileCreate { get; set; }

    public override UserError[] UserErrors => FileCreate?.UserErrors;
}
