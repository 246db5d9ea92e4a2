using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IViewContext
{
    Task<IView?> GetViewAsync(string modelName);

    /// <summary>
    /// Ensures the model's Sage100 data model view exists.
    /// </summary>
    Task EnsureViewExistsAsync(string modelName);
}
