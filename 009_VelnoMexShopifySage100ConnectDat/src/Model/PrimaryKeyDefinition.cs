/*
 * Builds the primary key definition for one model from a single metadata row, and checks
 * caller-supplied column names against it. The constructor reads the semicolon-separated
 * OfficeLine key columns, lowercases and sorts them, and loads the key and search cache sizes and
 * timeouts. The validation methods then compare column names against that list without regard to
 * case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class PrimaryKeyDefinition : IPrimaryKeyDefinition
    {
        private int _keyCacheTimeoutSeconds;

        private TimeSpan _keyCacheTimeout;
        private int _searchCacheTimeoutSeconds;

        private TimeSpan _searchCacheTimeout;
        public string ModelName { get; private set; }
        public List<string> PrimaryKeyColumnsOfficeLine { get; private set; }

        public int KeyCacheSize { get; private set; }

        public int KeyCacheTimeoutSeconds
        {
            get => _keyCacheTimeoutSeconds;
            // Setting the seconds also refreshes the stored TimeSpan, so KeyCacheTimeout always
            // matches KeyCacheTimeoutSeconds.
            private set { _keyCacheTimeoutSeconds = value; _keyCacheTimeout = value.ToTimeSpan(); }
        }

        public int SearchCacheSize { get; private set; }

        public int SearchCacheTimeoutSeconds
        {
            get => _searchCacheTimeoutSeconds;
            private set { _searchCacheTimeoutSeconds = value; _searchCacheTimeout = value.ToTimeSpan(); }
        }

        public TimeSpan KeyCacheTimeout => _keyCacheTimeout;
        public TimeSpan SearchCacheTimeout => _searchCacheTimeout;

        public PrimaryKeyDefinition(string modelName, DataTable pkData)
        {
            ModelName = modelName;
            PrimaryKeyColumnsOfficeLine = new List<string>();
            // Exactly one definition row is required; zero rows or several rows throw instead of
            // picking one.
            if (pkData.Rows.Count == 0)
            {
                throw new DataException("No primary key definitions for object \"" + modelName + "\"");
            }

            if (pkData.Rows.Count > 1)
            {
                throw new DataException("Too many primary key definitions for object \"" + modelName + "\"");
            }

            DataRow dataRow = pkData.Rows[0];
            // Empty segments are dropped, so "ID;;Shop;" gives ["id", "shop"]; a value made only
            // of semicolons leaves nothing and throws below.
            string[] array = dataRow.ToString("PrimaryKeyOfficeLine")
                .ToLower(CultureInfo.InvariantCulture)
                .Split(";", StringSplitOptions.RemoveEmptyEntries);

            if (array.Length == 0)
            {
                throw new DataException("No \"OfficeLine\" primary key definition for object \"" + modelName + "\"");
            }

            PrimaryKeyColumnsOfficeLine.AddRange(array);
            // Sorting gives the column list a fixed order, whatever order the metadata used.
            PrimaryKeyColumnsOfficeLine.Sort();
            KeyCacheSize = dataRow.ToInt32("KeyCacheSize");
            KeyCacheTimeoutSeconds = dataRow.ToInt32("KeyCacheTimeout");
            SearchCacheSize = dataRow.ToInt32("SearchCacheSize");
            SearchCacheTimeoutSeconds = dataRow.ToInt32("SearchCacheTimeout");
        }

        public PrimaryKeyCheckResult ValidatePrimaryKeyOfficeLine(IDatabaseColumnDictionary pkValues)
        {
            // Only the dictionary's column names are checked; their values play no part.
            return ValidatePrimaryKeyOfficeLine(pkValues.Keys);
        }

        /// <summary>
        /// Duplicate names collapse in the set. With key {id, shop}: {ID, Shop} is Valid, {id} is
        /// Vague, and {id, name} or {id, shop, x} is Invalid.
        /// </summary>
        public PrimaryKeyCheckResult ValidatePrimaryKeyOfficeLine(IEnumerable<string> pkColumns)
        {
            HashSet<string> givenSet = pkColumns.ToHashSet(StringComparer.OrdinalIgnoreCase);
            HashSet<string> definedSet =
                PrimaryKeyColumnsOfficeLine.ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (givenSet.Count == definedSet.Count && definedSet.All(givenSet.Contains))
            {
                return PrimaryKeyCheckResult.Valid;
            }

            // This is reached only when the sets differ. A given set with no name outside the key
            // must then be strictly smaller, which means a partial key (Vague). An empty set also
            // counts as Vague, because the constructor guarantees at least one key column.
            return (givenSet.Count > definedSet.Count || !givenSet.All(definedSet.Contains))
                ? PrimaryKeyCheckResult.Invalid
                : PrimaryKeyCheckResult.Vague;
        }
    }
}
