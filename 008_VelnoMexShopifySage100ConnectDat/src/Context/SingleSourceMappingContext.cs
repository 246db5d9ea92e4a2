/*
 * Returns single-source mappings for one model name or for a set of model names by merging
 * database rows with mappings declared in code by the injected change-tracking table providers.
 * Database rows are read first through the inherited GetResultsAsync. Code-declared specs are
 * appended only when no entry with the same ModelName, PropertyName, TableName and ColumnName
 * exists, compared case-insensitively. So a database row always takes precedence over a matching
 * code declaration.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    public class SingleSourceMappingContext : DataContext, ISingleSourceMappingContext
    {
        /// <summary>
        /// Enumerated again on every lookup, and provider order decides the order in which
        /// code-declared entries are appended.
        /// </summary>
        private readonly IEnumerable<IChangeTrackingTableProvider> _changeTrackingTableProviders;

        public SingleSourceMappingContext(
            IDatabaseContext databaseContext,
            IPrimaryKeyManager primaryKeyManager,
            IEnumerable<IChangeTrackingTableProvider> changeTrackingTableProviders,
            IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory)
        {
            _changeTrackingTableProviders = changeTrackingTableProviders;
        }

        public async System.Threading.Tasks.Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string modelName)
        {
            // Database-declared rows for the model; no rows yields an empty list.
            var command = SingleSourceMappingsQueryBuilder.GetSingleSourceMappingsCommand();
            // The null-conditional and fallback turn a null result into an empty list, so the
            // append step below always has a list to add to.
            var dbMappings = (await GetResultsAsync<SingleSourceMapping>(command, new { ModelName = modelName }))?.ToList<ISingleSourceMapping>()
                             ?? new List<ISingleSourceMapping>();

            // Code-declared mappings are appended only when no row with the same
            // ModelName + PropertyName + TableName + ColumnName is already present.
            AppendCodeDeclaredMappings(dbMappings, x => x.ModelName.Equals(modelName, System.StringComparison.OrdinalIgnoreCase));

            return dbMappings.ToArray();
        }

        /// <summary>
        /// Unlike the single-name overload, this one filters in memory rather than in SQL.
        /// </summary>
        public async System.Threading.Tasks.Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string[] modelNames)
        {
            var command = SingleSourceMappingsQueryBuilder.GetAllSingleSourceMappingsCommand();
            // All mapping rows are read and then filtered case-insensitively, so modelNames
            // {"Customer"} keeps a row whose ModelName is "CUSTOMER".
            var dbMappings = (await GetResultsAsync<SingleSourceMapping>(command))
                ?.Where(x => modelNames.Contains(x.ModelName, System.StringComparer.OrdinalIgnoreCase)).ToList<ISingleSourceMapping>() ?? new List<ISingleSourceMapping>();

            // Code-declared mappings scoped to the modelNames set, same fill-in
            // semantics as the single-name overload.
            AppendCodeDeclaredMappings(dbMappings, x => modelNames.Contains(x.ModelName, System.StringComparer.OrdinalIgnoreCase));

            return dbMappings.ToArray();
        }

        // Collects every provider's code-declared SingleSourceMappingSpec instances matching
        // the supplied predicate and appends only those not already present (same ModelName +
        // PropertyName + TableName + ColumnName, compared case-insensitively).
        private void AppendCodeDeclaredMappings(List<ISingleSourceMapping> mappings, System.Func<SingleSourceMappingSpec, bool> modelFilter)
        {
            // Entries added here are checked against later specs too, so when two providers
            // declare the same four-part key, only the first one is kept.
            foreach (var provider in _changeTrackingTableProviders)
            {
                foreach (var spec in provider.SingleSourceMappings)
                {
                    if (!modelFilter(spec))
                        continue;

                    // A linear scan over the growing list, so cost rises with mapping count times
                    // spec count.
                    var alreadyDeclared = mappings.Any(x =>
                        x.ModelName.Equals(spec.ModelName, System.StringComparison.OrdinalIgnoreCase)
                        && x.PropertyName.Equals(spec.PropertyName, System.StringComparison.OrdinalIgnoreCase)
                        && x.TableName.Equals(spec.TableName, System.StringComparison.OrdinalIgnoreCase)
                        && x.ColumnName.Equals(spec.ColumnName, System.StringComparison.OrdinalIgnoreCase));

                    if (alreadyDeclared)
                        continue;
                    // AdditionalPrimaryKeyOfficeLine is copied over but is not part of the
                    // duplicate check. A spec that differs from an existing entry only in that
                    // value is therefore skipped.
                    mappings.Add(new SingleSourceMapping(spec.ModelName, spec.PropertyName, spec.TableName, spec.ColumnName, spec.AdditionalPrimaryKeyOfficeLine));
                }
            }
        }
    }
}
