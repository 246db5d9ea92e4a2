using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;

/// <summary>
/// Response from file association mutation.
/// </summary>
/// <param name="FileId">Shopify GID of the associated file.</param>
public record FileAssociationResponse(
    string FileId);
