/*
 * Lists one shop's payment gateway names as plain strings.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IMediumOfPaymentGatewayContext
{
    Task<IReadOnlyList<string>> GetGatewaysAsync(short shopId);
}
