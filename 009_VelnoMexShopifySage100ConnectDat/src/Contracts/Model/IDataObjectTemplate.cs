/*
 * Describes a model only by its name and supplies its primary-key definition asynchronously.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IDataObjectTemplate
{
    string ModelName { get; }
    Task<IPrimaryKeyDefinition> GetPrimaryKeysAsync();
}
