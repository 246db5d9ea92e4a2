/*
 * Models the staged-upload reply, where each target gives an upload URL, a resource URL and
 * name/value parameters. These are exposed both as concrete types for JSON and through the
 * contract interfaces.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;

public class StagedUploadParameter(string name, string value) : IStagedUploadParameter
{
    public string Name => name;
    public string Value => value;
}

public class StagedUploadResponse : BaseMutationDto, IStagedUploadResponse
{
    [JsonConverter(typeof(StagedTargetArrayConverter))]
    public required IStagedUploadTarget[] StagedTargets { get; init; }

    private sealed class StagedTargetArrayConverter : JsonConverter<IStagedUploadTarget[]>
    {
        public override IStagedUploadTarget[]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            JsonSerializer.Deserialize<StagedUploadTarget[]>(ref reader, options)?.ToArray<IStagedUploadTarget>();

        public override void Write(Utf8JsonWriter writer, IStagedUploadTarget[] value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, options);
    }
}

public class StagedUploadTarget : IStagedUploadTarget
{
    /// <summary>
    /// Deserialization uses this parameterless constructor and fills the init properties from url,
    /// resourceUrl and parameters.
    /// </summary>
    [JsonConstructor]
    public StagedUploadTarget()
    {
    }

    public StagedUploadTarget(
        string url,
        string resourceUrl,
        StagedUploadParameter[] parameters
    )
    {
        UploadParameters = parameters;
        ResourceUrl = resourceUrl;
        Url = url;
    }

    [JsonPropertyName("url")]
    public string Url { get; init; }

    [JsonPropertyName("resourceUrl")]
    public string ResourceUrl { get; init; }

    [JsonPropertyName("parameters")]
    public StagedUploadParameter[]? UploadParameters { get; init; }

    /// <summary>
    /// Each access builds a new interface-typed array. Null parameters stay null.
    /// </summary>
    IStagedUploadParameter[]? IStagedUploadTarget.Parameters => UploadParameters?.ToArray<IStagedUploadParameter>();
}
