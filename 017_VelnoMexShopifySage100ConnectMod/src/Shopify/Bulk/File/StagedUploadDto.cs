/*
 * Deserialization shapes for the staged upload mutation. The container exposes the payload's user
 * errors through the base class, and these are null when the payload is missing.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

/// <summary>
/// The answer of stagedUploadsCreate: one upload target per requested file.
/// </summary>
public class StagedUploadContainerDto : BaseMutationContainerDto
{
    /// <summary>
    /// The JSON name differs from the property name, so it is mapped explicitly.
    /// </summary>
    [JsonPropertyName("stagedUploadsCreate")]
    public StagedUploadDto? StagedUploads { get; init; }

    public override UserError[]? UserErrors => StagedUploads?.UserErrors;
}

public class StagedUploadDto : BaseMutationDto
{
    public StagedUploadTarget[]? StagedTargets { get; init; }
}
