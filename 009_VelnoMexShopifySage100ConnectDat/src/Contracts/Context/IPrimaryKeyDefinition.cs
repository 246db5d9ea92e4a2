/*
 * Describes one model's Office Line primary key and its cache limits. It gives the key columns and
 * checks a column list or a value dictionary against them, with sizes and timeouts for a key cache
 * and a search cache.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IPrimaryKeyDefinition
{
    PrimaryKeyCheckResult ValidatePrimaryKeyOfficeLine(IDatabaseColumnDictionary pkValues);
    PrimaryKeyCheckResult ValidatePrimaryKeyOfficeLine(IEnumerable<string> pkColumns);

    public string ModelName { get; }
    List<string> PrimaryKeyColumnsOfficeLine { get; }
    int KeyCacheSize { get; }
    int KeyCacheTimeoutSeconds { get; }
    TimeSpan KeyCacheTimeout { get; }
    int SearchCacheSize { get; }
    int SearchCacheTimeoutSeconds { get; }
    TimeSpan SearchCacheTimeout { get; }
}
