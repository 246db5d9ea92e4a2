using System.Text;
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;

/// <summary>
/// The base class for all mutation dtos
/// </summary>
public abstract class BaseMutationDto : IMutationDto
{
    // A list of errors that occurred while executing the mutation.
    [JsonPropertyName("userErrors")]
    public UserError[] UserErrors { get; init; }

    public virtual string GetUserMessages()
    {
        if (UserErrors.IsNullOrEmpty())
        {
            return null;
        }

        var stringBuilder = new StringBuilder();
        foreach (var userError in UserErrors)
        {
            stringBuilder.AppendLine(userError.GetMessage());
        }

        return stringBuilder.ToString();
    }
}
