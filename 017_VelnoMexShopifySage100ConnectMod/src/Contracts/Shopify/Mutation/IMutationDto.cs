/*
 * Same shape as IMutationContainerDto: nullable user errors and a message text.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;

public interface IMutationDto
{
    UserError[]? UserErrors { get; }

    string? GetUserMessages();
}
