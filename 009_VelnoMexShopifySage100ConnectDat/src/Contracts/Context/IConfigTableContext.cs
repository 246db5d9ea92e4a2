/*
 * Generic row access to a config table described by a ConfigTableSchema, with column values passed
 * as name-to-value dictionaries whose values may be null.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using Sdk.Model.Config;

    public interface IConfigTableContext
    {
        Task<IReadOnlyList<ConfigRow>> GetRowsAsync(ConfigTableSchema schema, CancellationToken cancellationToken);

        Task<ConfigWriteResult> InsertAsync(ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> values, CancellationToken cancellationToken);

        /// <summary>
        /// Update and delete receive the row's expected current values, and update also receives
        /// the new values; every write reports a ConfigWriteResult.
        /// </summary>
        Task<ConfigWriteResult> UpdateAsync(ConfigTableSchema schema, IReadOnlyDictionary<string, object?> expectedValues,
            IReadOnlyDictionary<string, object?> newValues, CancellationToken cancellationToken);

        Task<ConfigWriteResult> DeleteAsync(ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> expectedValues, CancellationToken cancellationToken);

        Task<int> CleanupDuplicatesAsync(ConfigTableSchema schema, IReadOnlyDictionary<string, object?> identityValues, CancellationToken cancellationToken);
    }
}
