/*
 * Mutation payload: created files under "files", plus UserErrors inherited from BaseMutationDto.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FilesCreateDto : BaseMutationDto
{
    [JsonPropertyName("files")]
    public FileDto[] Files { get; set; }
}
