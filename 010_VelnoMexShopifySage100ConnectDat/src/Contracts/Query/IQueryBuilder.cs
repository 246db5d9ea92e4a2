/*
 * Yields a SQL command text and a separate parameter object for it.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;

public interface IQueryBuilder
{
    string GetQueryCommand();
    object GetQueryParameter();
}
