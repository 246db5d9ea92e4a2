/*
 * Holds a view name that is fixed at construction.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;

public class View(string viewName) : IView
{
    public string ViewName { get; } = viewName;
}
