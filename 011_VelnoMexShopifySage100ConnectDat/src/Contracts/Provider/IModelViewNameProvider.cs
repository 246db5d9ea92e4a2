/*
 * Asynchronously gives the view name for a model name, or null.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Provider;

public interface IModelViewNameProvider
{
    Task<string?> ProvideViewNameAsync(string modelName);
}
