/*
 * Reads lookup items for a tenant by lookup key, by key plus a parent value, or from a configured
 * SQL source, and lists the user-defined fields of an ERP table.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using Sdk.Model.Config;

    public interface IErpLookupContext
    {
        /// <summary>
        /// The tenant is a short here, while the catalog contexts take an int mandant.
        /// </summary>
        Task<IReadOnlyList<LookupItem>> GetLookupAsync(string lookupKey, short mandant, CancellationToken cancellationToken);
        Task<IReadOnlyList<LookupItem>> GetDependentLookupAsync(string lookupKey, string parentValue, short mandant, CancellationToken cancellationToken);

        /// <summary>User-defined fields of an ERP table.</summary>
        Task<IReadOnlyList<string>> GetUserFieldsAsync(string erpTableName, CancellationToken cancellationToken);

        /// <summary>Lookup items read from a configured SQL source.</summary>
        Task<IReadOnlyList<LookupItem>> GetSettingsSourceLookupAsync(string sourceSql, short mandant, CancellationToken cancellationToken);
    }
}
