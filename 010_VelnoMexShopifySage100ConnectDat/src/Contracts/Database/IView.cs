/*
 * Contract for anything that exposes a view name, and nothing more.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IView
{
    string ViewName { get; }
}
