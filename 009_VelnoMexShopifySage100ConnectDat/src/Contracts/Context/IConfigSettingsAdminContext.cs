/*
 * Admin access to config settings: list all rows, find one by shop and id, and write a new value.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using Sdk.Model.Config;

    public interface IConfigSettingsAdminContext
    {
        /// <summary>Lists all settings.</summary>
        Task<IReadOnlyList<ConfigSettingAdminRow>> GetSettingsAsync(CancellationToken cancellationToken);

        /// <summary>Resolves one row. Returns null when absent.</summary>
        Task<ConfigSettingAdminRow?> FindAsync(short shopId, int id, CancellationToken cancellationToken);

        /// <summary>
        /// Addresses the row by the same shop id and id as FindAsync; the value arrives as a string
        /// whatever the setting's type.
        /// </summary>
        Task<ConfigWriteResult> UpdateValueAsync(short shopId, int id, string value, CancellationToken cancellationToken);
    }
}
