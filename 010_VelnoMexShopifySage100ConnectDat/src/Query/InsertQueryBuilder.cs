/*
 * Builds a parameterized SQL INSERT for one model, appending the statement to the shared
 * QueryBuilder and each property value to Parameters.
 */
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

public class InsertQueryBuilder<TModel> : BaseQueryBuilder
	where TModel : class
{
	public InsertQueryBuilder(string beginEscapeChar, string endEscapeChar)
		: base(beginEscapeChar, endEscapeChar)
	{
	}

	/// <summary>
	/// Returns this for chaining; each call appends another INSERT statement.
	/// </summary>
	public InsertQueryBuilder<TModel> Insert(TModel model)
	{
		var tableName = GetTableNameEscaped(typeof(TModel));
		var propertyValues = GetPropertyValues(model);
		var columns = GetColumnNamesConcatenated(typeof(TModel));
		var valueParameters = propertyValues
			.Select(GetInsertParameterName)
			.ToArray();

		QueryBuilder
			.AppendLine($"INSERT INTO {tableName} ({columns})")
			.AppendLine($"VALUES ({string.Join(", ", valueParameters)})");

		// Names here must match those written into VALUES, so both come from
		// GetInsertParameterName.
		foreach (var propertyValue in propertyValues)
		{
			var parameterName = GetInsertParameterName(propertyValue);

			Parameters.Add(parameterName, propertyValue.Value);
		}

		return this;
	}

	private static string GetInsertParameterName(Model.Query.PropertyValue value) => $"@pi_{value.PropertyName}";
}
