/*
 * Contract for mutation results that expose their user errors both as a list and as one message
 * string.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;

public interface IMutationResponse
{
    List<UserError> UserErrors { get; }

    string GetUserMessages();
}
