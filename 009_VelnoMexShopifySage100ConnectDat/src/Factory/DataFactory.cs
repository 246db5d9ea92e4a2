using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Factory
{

    /// <summary>
    /// Provides factory methods for creating instances of various data-related models,
    /// reducing a bit of overhead when creating complex objects.
    /// </summary>
    public static class DataFactory
	{
		public static IDatabaseColumn CreateDatabaseColumn(string value)
		{
			return new DatabaseColumn(value);
		}

		public static IDatabaseColumn CreateDatabaseColumn(string key, string value)
		{
			return new DatabaseColumn(key, value);
		}
	}
}
