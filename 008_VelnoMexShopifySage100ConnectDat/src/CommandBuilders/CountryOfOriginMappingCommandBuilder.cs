/*
 * Builds the query that reads country-of-origin mappings and returns source values and country
 * codes with surrounding spaces trimmed.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders
{
    public static class CountryOfOriginMappingCommandBuilder
    {
        private const int CountryCodeLength = 2;
        private const string CountryCodeLengthParameter = "countryCodeLength";

        public static SqlQueryBuilder BuildSelectMappings(SqlQueryBuilder queryBuilder)
        {
            queryBuilder
                .Select(
                    "LTRIM(RTRIM([SourceValue])) AS SourceValue",
                    "LTRIM(RTRIM([CountryCode])) AS CountryCode")
                .From("[dbo].[SC_Config_CountryOfOriginMapping]", true)
                .WhereParameter("SourceValue", "<>", "emptySourceValue", "");

            // Continues the filter after the empty-source check: only rows whose trimmed country
            // code has exactly two characters are kept, so " DE " passes and "DEU" does not.
            queryBuilder.AppendLine("AND LEN(LTRIM(RTRIM([CountryCode]))) = @countryCodeLength");

            queryBuilder.Parameters.Add(CountryCodeLengthParameter, CountryCodeLength);

            return queryBuilder;
        }
    }
}
