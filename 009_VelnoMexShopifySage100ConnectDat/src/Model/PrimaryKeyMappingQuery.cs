/*
 * Describes the fragments of a query that maps ERP key expressions to Shopify and shop ID
 * expressions: a required FROM clause, an optional WHERE and GROUP BY, and parameters that default
 * to an empty dictionary.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public sealed class PrimaryKeyMappingQuery
    {
        public required string FromClause { get; init; }
        public string? WhereClause { get; init; }
        public string? GroupByClause { get; init; }
        public required string ShopifyIdExpression { get; init; }
        public required string ShopIdExpression { get; init; }
        public required IReadOnlyDictionary<string, string> ErpKeyExpressions { get; init; }
        public IReadOnlyDictionary<string, object?> Parameters { get; init; }
            = new Dictionary<string, object?>();
    }
}
