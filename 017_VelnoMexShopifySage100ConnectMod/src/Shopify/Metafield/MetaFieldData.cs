/*
 * The answers of metafieldsSet, metafieldsDelete, metafieldDefinitions and metafieldDefinitionCreate.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Metafield;

/// <summary>
/// The container exposes the metafieldsSet payload's user errors, or null when that payload is
/// absent.
/// </summary>
public class MetaFieldsSetData : BaseMutationContainerDto
{
    /// <summary>
    /// The attribute pins the name metafieldsSet, which the camel-cased C# name (metaFieldsSet)
    /// would not match.
    /// </summary>
    [JsonPropertyName("metafieldsSet")]
    public MetaFieldsSetPayloadDto? MetaFieldsSet { get; init; }

    public override UserError[]? UserErrors => MetaFieldsSet?.UserErrors;
}

public class MetaFieldsSetPayloadDto : BaseMutationDto
{
    [JsonPropertyName("metafields")]
    public MetaFieldDto[]? MetaFields { get; init; }
}

public class MetaFieldDto
{
    public string? Id { get; init; }
    public string? OwnerId { get; init; }
    public string? Namespace { get; init; }
    public string? Key { get; init; }
    public string? Value { get; init; }
}

public class MetaFieldsDeleteData : BaseMutationContainerDto
{
    [JsonPropertyName("metafieldsDelete")]
    public MetaFieldsDeletePayloadDto? MetaFieldsDelete { get; init; }

    public override UserError[]? UserErrors => MetaFieldsDelete?.UserErrors;
}

public class MetaFieldsDeletePayloadDto : BaseMutationDto
{
    /// <summary>
    /// Deleted metafields come back under deletedMetafields in the same shape as set ones.
    /// </summary>
    [JsonPropertyName("deletedMetafields")]
    public MetaFieldDto[]? DeletedMetaFields { get; init; }
}

/// <summary>
/// This is a query answer, not a mutation, so it has no base container and no user errors to
/// report.
/// </summary>
public class MetaFieldDefinitionsData
{
    [JsonPropertyName("metafieldDefinitions")]
    public MetaFieldDefinitionConnectionDto? MetaFieldDefinitions { get; init; }
}

public class MetaFieldDefinitionConnectionDto
{
    /// <summary>
    /// Each definition node is read as a BaseDto, so only what that base type carries is kept.
    /// </summary>
    public BaseDto[]? Nodes { get; init; }
}

public class MetaFieldDefinitionCreateData : BaseMutationContainerDto
{
    [JsonPropertyName("metafieldDefinitionCreate")]
    public MetaFieldDefinitionCreatePayloadDto? MetaFieldDefinitionCreate { get; init; }

    public override UserError[]? UserErrors => MetaFieldDefinitionCreate?.UserErrors;
}

public class MetaFieldDefinitionCreatePayloadDto : BaseMutationDto
{
    /// <summary>
    /// The created definition is also read as a BaseDto; its name needs no attribute because camel
    /// casing matches it.
    /// </summary>
    public BaseDto? CreatedDefinition { get; init; }
}
