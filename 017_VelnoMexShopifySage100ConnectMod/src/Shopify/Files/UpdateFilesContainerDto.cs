/*
 * Deserialization shape for the file update answer. The payload holds the changed files and the
 * container forwards its user errors.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;

/// <summary>
/// The answer of fileUpdate.
/// </summary>
public class UpdateFilesContainerDto : BaseMutationContainerDto
{
    /// <summary>
    /// Explicit JSON name, since the property is named differently.
    /// </summary>
    [JsonPropertyName("fileUpdate")]
    public UpdateFilesDto? UpdateFiles { get; init; }

    public override UserError[]? UserErrors => UpdateFiles?.UserErrors;
}

public class UpdateFilesDto : BaseMutationDto
{
    public FileDto[]? Files { get; init; }
}
