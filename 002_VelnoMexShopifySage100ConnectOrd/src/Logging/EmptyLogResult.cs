/*
 * Declares an empty internal class that has no members or behavior.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

internal class EmptyLogResult
{
}
