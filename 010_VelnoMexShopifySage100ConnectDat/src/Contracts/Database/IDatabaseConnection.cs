/*
 * Exposes only a ready-built connection string, which DatabaseConnection builds in its
 * constructor.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IDatabaseConnection
{
    string ConnectionString { get; }
}
