/*
 * Reads single configuration values for a shop by group and name and interprets them as booleans,
 * using a caller-supplied default when a value is missing or unreadable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
    using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Configuration;
    using System.Linq;
    using System.Threading.Tasks;

    public class ConfigSettingsContext
        : DataContext,
          IConfigSettingsContext
    {
        public ConfigSettingsContext(
            IDatabaseContext databaseContext,
            IPrimaryKeyManager primaryKeyManager,
            IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, primaryKeyManager, queryBuilderFactory)
        {
        }

        public async Task<string> GetValueAsync(short shopId, string group, string name)
        {
            var query = this.QueryBuilderFactory
                .GetSelectBuilder<ConfigSettingRow>("[", "]")
                .Select(true)
                .Where(x => x.ShopId, "=", shopId)
                .Where(x => x.Group, "=", group)
                .Where(x => x.Name, "=", name);

            // Takes the value from the first returned row; when the read yields null or no rows
            // the result is null, which GetBoolAsync treats as missing.
            var rows = await this.GetResultsAsync<ConfigSettingRow>(query);
            return rows?.FirstOrDefault()?.Value;
        }

        public async Task<bool> GetBoolAsync(
            short shopId,
            string group,
            string name,
            bool defaultValue)
        {
            var value = await this.GetValueAsync(shopId, group, name);

            // Null, empty and whitespace-only values all count as unset.
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            // Trimmed "1" and "-1" mean true and "0" means false. Any other text goes to
            // bool.TryParse, so "True" gives true while "yes" or "2" falls back to defaultValue.
            return value.Trim() switch
            {
                "1" or "-1" => true,
                "0" => false,
                _ => bool.TryParse(value, out var result) ? result : defaultValue
            };
        }
    }
}
