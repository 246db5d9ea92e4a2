/*
 * Pairs a model name with the primary key of the referenced object of that model that is missing.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IMissingReference
{
    string ModelName { get; }
    IDatabaseColumnDictionary PrimaryKeyMissingReference { get; }
}
