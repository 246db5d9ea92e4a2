using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Factory;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using System.Data.Common;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Helpers
{
    /// <summary>
	/// Provides helper methods for database operations, including generating ERP field lists, SQL query components,
	/// and column mappings for SQL Server-based operations.
	/// </summary>
	public static class DatabaseHelper
	{
		/// <summary>
		/// Generates a comma-separated string of ERP field names starting from 1 up to the maximum ERP key size.
		/// </summary>
		/// <param name="tableName">The name of the database table.</param>
		/// <returns>A string containing a comma-separated list of ERP field names.</returns>
		public static string GetErpFieldList(string tableName) => GetErpFieldList(1, 0, tableName);

        /// <summary>
        /// Generates a comma-separated string of ERP field names, starting from a specified value up to the maximum ERP key size.
        /// </summary>
        /// <param name="startValue">The starting value for generating ERP field names.</param>
        /// <param name="tableName">The name of the database table.</param>
        /// <returns>A string containing a comma-separated list of ERP field names starting from the specified value.</returns>
        public static string GetErpFieldList(int startValue = 1, string tableName = null) => GetErpFieldList(startValue, 0, tableName);

        /// <summary>
        /// Generates a comma-separated string of ERP field names within a defined range and optional table name.
        /// </summary>
        /// <param name="startValue">The starting value for generating ERP field names.</param>
        /// <param name="maxValue">The maximum value for ERP field names. Defaults to <see cref="Constants.MaxErpKeySize"/> if 0.</param>
        /// <param name="tableName">The name of the database table. Optional.</param>
        /// <returns>A string containing a comma-separated list of ERP field names.</returns>
        public static string GetErpFieldList(int startValue = 1, int maxValue = 0, string tableName = null)
		{

			if (maxValue > Constants.MaxErpKeySize)
			{
				throw new ArgumentOutOfRangeException(nameof(maxValue), maxValue + " is greater than maximum permitted key value of " + Constants.MaxErpKeySize);
			}

			if (startValue < 1 || startValue > Constants.MaxErpKeySize)
			{
				throw new ArgumentOutOfRangeException(nameof(startValue), startValue + " must be within range of 1 and " + Constants.MaxErpKeySize);
			}

			if (maxValue == 0)
			{
				maxValue = Constants.MaxErpKeySize;
			}

			StringBuilder result = new StringBuilder();
			var format = (string.IsNullOrEmpty(tableName) ? string.Empty : EscapeColumnName(tableName) + ".") + EscapeColumnName("Erp{0}");
			for (int i = startValue; i <= maxValue; i++)
			{
				result.ClauseCommaSeparated(string.Format(format, i));
			}

			return result.ToString();
		}

		public static IEnumerable<IDatabaseColumn> CreateFromString(string value, string table = null)
		{
			List<IDatabaseColumn> result = new List<IDatabaseColumn>();

			var andClauses = value.Split(new string[] { " AND " }, StringSplitOptions.RemoveEmptyEntries).Select(DataFactory.CreateDatabaseColumn);

			result.AddRange(andClauses);

			if (!string.IsNullOrEmpty(table))
			{
				foreach (var databaseColumn in result.Where(databaseColumn => string.IsNullOrEmpty(databaseColumn.Table)))
				{
					databaseColumn.SetTableName(table);
				}
			}
			return result;
		}

		public static string ConvertToString(IEnumerable<IDatabaseColumn> columns)
		{
			StringBuilder key = new StringBuilder();
			foreach (var databaseColumn in columns)
			{
				key.ClauseAnd(databaseColumn.GetColumnWithValue(true));
			}

			return key.ToString();
		}

		/// <summary>
		/// Wraps a column name in square brackets for safe SQL query usage.
		/// </summary>
		/// <param name="columnName">The column name to escape.</param>
		/// <returns>The escaped column name, surrounded by square brackets.</returns>
		public static string EscapeColumnName(string columnName)
		{
			if (!columnName.StartsWith("[") && !columnName.EndsWith("]"))
			{
				return "[" + columnName + "]";
			}
			return columnName;
		}

		public static void FilterAnd(StringBuilder filterBuilder, IDictionary<string, string> filterValues)
		{
			foreach (var filterValue in filterValues)
			{
				// A bracketed or table-qualified column such as [t].[c] gives the parameter name t_c.
				var and = EscapeColumnName(filterValue.Key) + " = @" + filterValue.Key.Replace("[", "").Replace("]", "").Replace('.', '_');
				filterBuilder.ClauseAnd(and);
			}
		}

        public static void FilterAnd(StringBuilder filterBuilder, DatabaseColumnDictionary filterDictionary)
        {

            if (filterDictionary == null)
            {
                return;
            }

            Dictionary<string, string> filterValues = new Dictionary<string, string>();
            foreach (var filterValue in filterDictionary)
            {
                var and = filterValue.Value;
                filterValues.Add(and.GetFullyQualifiedColumn(), and.Value ?? "");
            }

            DatabaseHelper.FilterAnd(filterBuilder, filterValues);
        }

        public static async Task ValuesCommaSeparatedAsync(StringBuilder valueListBuilder, string modelName, IPrimaryKey primaryKey, ICachedDataFactory cachedDataFactory)
        {
            var primaryKeyDefinition = await cachedDataFactory.GetPrimaryKeyDefinitionAsync(modelName);
            ValuesCommaSeparated(valueListBuilder, primaryKeyDefinition.PrimaryKeyColumnsOfficeLine, primaryKey.OfficeLine);
        }

        public static void ValuesCommaSeparated(StringBuilder valueListBuilder, IEnumerable<string> columns, IDatabaseColumnDictionary values)
        {
            foreach (var column in columns)
            {
                string value = "NULL";
                if (values.TryGetValue(column, out var databaseColumn))
                {
                    value = (databaseColumn.Value ?? "").ToSqlString();
                }
                valueListBuilder.ClauseCommaSeparated(value);
            }
        }

        public static IDictionary<string, string> GetValuesFromColumns(IEnumerable<string> columns, IDatabaseColumnDictionary values)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var column in columns)
            {
                string value = "NULL";
                if (values.TryGetValue(column, out var databaseColumn))
                {
                    value = databaseColumn.Value ?? "";
                }
                result.Add(column, value);
            }
            return result;
        }

        public static void ColumnsCommaSeparated(StringBuilder columnsListBuilder, IPrimaryKeyDefinition primaryKeyDefinition, bool convertPrimaryColumn = false)
        {
            ColumnsCommaSeparated(columnsListBuilder, primaryKeyDefinition.PrimaryKeyColumnsOfficeLine, convertPrimaryColumn);
        }

        public static void ColumnsCommaSeparated(StringBuilder columnsListBuilder, IEnumerable<string> columns, bool convertPrimaryColumn = false)
        {
            foreach (var column in columns)
            {
                columnsListBuilder.ClauseCommaSeparated(string.Format((convertPrimaryColumn ? "CONVERT(VARCHAR(900), {0}) AS {0}" : "{0}"), EscapeColumnName(column)));
            }
        }

        /// <summary>
        /// Determines whether a given DB type requires a defined length.
        /// </summary>
        /// <param name="dbType">The database type to check.</param>
        /// <returns>True if the type has a length attribute, otherwise false.</returns>
        public static bool HasLength(DbType dbType)
		{
			switch (dbType)
			{
				case DbType.AnsiString:
				case DbType.Binary:
				case DbType.String:
				case DbType.VarNumeric:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
				case DbType.Xml:
					return true;
				default:
					return false;
			}
		}

		public static SqlCommand MergeWith(this SqlCommand command, SqlCommand mergeCommand)
		{
			SqlCommand result = command.Clone();
			var text = mergeCommand.CommandText;

			SqlParameter[] parameters = new SqlParameter[mergeCommand.Parameters.Count];
			mergeCommand.Parameters.CopyTo(parameters, 0);

			var replacements = new System.Collections.Generic.Dictionary<string, string>();

			foreach (var parameter in parameters.OrderByDescending(x => x.ParameterName.Length))
			{
				var newGuid = Guid.NewGuid().ToString();
				var parameterName = parameter.ParameterName;
				var newParameterName = "@" + newGuid.Replace("-", "");
				text = text.Replace(parameterName, newParameterName);
				if (result.Parameters.Contains(parameter.ParameterName))
				{
					if (object.Equals(result.Parameters[parameter.ParameterName].Value, parameter.Value))
					{
						replacements.Add(newParameterName, parameterName);
					}
					else
					{
						result.Parameters.AddWithValue(newParameterName, parameter.Value);
					}
				}
				else
				{
					result.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
					replacements.Add(newParameterName, parameter.ParameterName);
				}
			}

			foreach (var replacement in replacements)
			{
				text = text.Replace(replacement.Key, replacement.Value);
			}

			result.CommandText += "; " + text ;

			return result;
		}

        public static string ToSqlString(this SqlCommand command)
        {
            string result = command.CommandText;
            var parameterNames = new System.Collections.Generic.List<string>();

            foreach (SqlParameter parameter in command.Parameters)
            {
                parameterNames.Add(parameter.ParameterName);
            }

            var orderedParameterNames = parameterNames.OrderByDescending(p => p.Length).ThenBy(p => p).ToArray();
            foreach (var parameterName in orderedParameterNames)
            {
                var parameter = command.Parameters[parameterName];
                result = result.Replace(parameterName, parameter.Value == null || parameter.Value is DBNull ? "NULL" : parameter.Value.ToString().ToSqlString());
            }

            return result;
        }
	}
}
