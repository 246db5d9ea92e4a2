/*
 * Builds parameterized SQL text for one model type by appending clauses to the base builder's
 * StringBuilder and adding matching values to its Dapper Parameters. Callers chain calls in SQL
 * order, such as Update then SetValues then Where, or Insert, or Select then From then Where then
 * GroupBy, because each call only appends text. Column names come from property-access lambdas or
 * from the model's public instance properties, which are cached per model. Update values use the
 * "pu_" prefix and where values use "pw_", so the same column can be set and filtered in one
 * statement without a name clash.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

/// <summary>
/// SQL query builder for model <see cref="TModel"/>.
/// </summary>
/// <typeparam name="TModel">Some model.</typeparam>
public class SqlQueryBuilder<TModel> : SqlQueryBuilder where TModel : class
{
  /// <summary>
  /// Only SetValues sets this, and it is never reset, so the first SetValues call on a builder
  /// writes SET and every later one writes a leading comma.
  /// </summary>
  private bool _updateSetIsSet;

  /// <summary>The rows of InsertParameters; Dapper runs the insert once for each of them.</summary>
  private TModel[]? _insertModels;

  public override object GetParameters() => (object?)_insertModels ?? Parameters;

  /// <summary>Initializes a new instance of the <see cref="SqlQueryBuilder{TModel}" /> class.</summary>
  /// <param name="viewOverrideRegistry">
  /// The view override registry.
  /// When specified, it will read the override definitions and determine if this view has an override when it finds the keyword "view" after "from" in the sql statement.
  /// </param>
  public SqlQueryBuilder(IViewOverrideRegistry viewOverrideRegistry = null) : base(viewOverrideRegistry)
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="SqlQueryBuilder{TModel}" /> class.
  /// </summary>
  /// <param name="model">The model.</param>
  /// <param name="viewOverrideRegistry">
  /// The view override registry.
  /// When specified, it will read the override definitions and determine if this view has an override when it finds the keyword "view" after "from" in the sql statement.
  /// </param>
  public SqlQueryBuilder(TModel model, IViewOverrideRegistry viewOverrideRegistry = null) : base(viewOverrideRegistry)
  {
    // Dapper uses the model as a template, so each of its public properties becomes a parameter of
    // the same name, which is what the @Property placeholders from InsertParameters bind to.
    Parameters = new DynamicParameters(model);
  }

  /// <summary>
  /// Defines the columns to select.
  /// </summary>
  /// <param name="columns">The columns.</param>
  /// <param name="top">An integer value specifying the number of records to return.</param>
  public new SqlQueryBuilder<TModel> Select(string columns, int? top = null) => (SqlQueryBuilder<TModel>)base.Select(columns, top);

  /// <summary>
  /// Defines to select all columns, which Dapper maps to the model's properties.
  /// </summary>
  public SqlQueryBuilder<TModel> Select() => Select("*");

  /// <summary>
  /// Defines to select the count.
  /// </summary>
  public new SqlQueryBuilder<TModel> SelectCount() => Select("COUNT(0) AS [Count]");

  /// <summary>
  /// Defines to select the count over.
  /// </summary>
  public SqlQueryBuilder<TModel> SelectCountOver() => Select("COUNT(0) OVER() AS [Count]");

  /// <summary>
  /// Defines the table to select from.
  /// </summary>
  /// <param name="tableName">Name of the table.</param>
  /// <param name="noLock">Turns off locking for the duration of the select.</param>
  public new SqlQueryBuilder<TModel> From(string tableName, bool noLock = true) => (SqlQueryBuilder<TModel>)base.From(tableName, noLock);

  /// <summary>
  /// Defines the parameters to use when updating record(s)
  /// </summary>
  /// <param name="tableName">The table to update records on.</param>
  /// <param name="updateValues">The values to update on the record</param>
  public SqlQueryBuilder<TModel> UpdateParameters(string tableName, Dictionary<string, object> updateValues)
  {
    // The first assignment goes on the same line as "SET "; with an empty dictionary only "SET "
    // is written.
    StringBuilder.AppendLine($"UPDATE {tableName}").Append("SET ");
    var index = 0;

    foreach (var (key, value) in updateValues)
    {
      // For example, {"Qty": 2, "Name": "A"} produces "SET \t[Qty] = @pu_Qty" and then "\t,[Name]
      // = @pu_Name", with values 2 and "A".
      var parameterName = $"pu_{key}";
      StringBuilder.AppendLine($"\t{(index == 0 ? "" : ",")}[{key}] = @{parameterName}");
      Parameters.Add(parameterName, value);
      index++;
    }

    return this;
  }

  /// <summary>
  /// Defines the parameters to use when updating record(s) and defines the columns to update.
  /// </summary>
  /// <param name="tableName">The update table.</param>
  public SqlQueryBuilder<TModel> Update(string tableName)
  {
    StringBuilder.AppendLine($"UPDATE {tableName}");

    return this;
  }

  /// <summary>
  /// Defines the values to update.
  /// </summary>
  /// <param name="expression">The expression to retrieve the property name from.</param>
  /// <param name="value">The property value.</param>
  /// <typeparam name="TProperty">Property type.</typeparam>
  public SqlQueryBuilder<TModel> SetValues<TProperty>(Expression<Func<TModel, TProperty>> expression, TProperty value)
  {
    // The column name is the property name taken from the lambda, so x => x.Qty gives "Qty" and
    // the parameter "pu_Qty".
    var columnName = expression.GetPropertyNameFromLambda();
    var parameterName = $"pu_{columnName}";

    StringBuilder.AppendLine(!_updateSetIsSet ? $"SET {columnName} = @{parameterName}" : $", {columnName} = @{parameterName}");

    Parameters.Add(parameterName, value);

    _updateSetIsSet = true;

    return this;
  }

  /// <summary>
  /// Defines the parameters to use when deleting record(s).
  /// </summary>
  /// <param name="tableName">The table to delete records from.</param>
  /// <param name="where">The property PrimaryKey and where statement info.</param>
  public new SqlQueryBuilder<TModel> Delete(string tableName, ErpPrimaryKey where) => (SqlQueryBuilder<TModel>)base.Delete(tableName, where);

  /// <summary>
  /// Defines the parameters to use when deleting record(s).
  /// </summary>
  /// <param name="tableName">The table to delete records from.</param>
  public SqlQueryBuilder<TModel> Delete(string tableName)
  {
    // Emits only the DELETE line, so rows are limited only by a later Where call.
    StringBuilder.AppendLine($"DELETE {tableName}");

    return this;
  }

  /// <summary>
  /// Defines the parameters to use when inserting a record.
  /// </summary>
  /// <param name="tableName">The table name to insert into.</param>
  /// <param name="model">The model.</param>
  public SqlQueryBuilder<TModel> InsertParameters(string tableName, TModel model) => InsertParameters(tableName, [model]);

  /// <summary>
  /// Defines an insert.
  /// </summary>
  /// <param name="tableName">Name of the table.</param>
  public SqlQueryBuilder<TModel> Insert(string tableName) => InsertParameters(tableName, []);

  /// <summary>
  /// Defines the parameters to use when inserting record(s).
  /// </summary>
  /// <param name="tableName">The table name to insert into.</param>
  /// <param name="models">The models.</param>
  public SqlQueryBuilder<TModel> InsertParameters(string tableName, TModel[] models)
  {
    // Every public instance property becomes a column, in reflection order, and each has a
    // placeholder of the same name, e.g. properties Id and Qty give "([Id], [Qty])" and "VALUES
    // (@Id, @Qty)".
    var propertyNames = GetPropertyNames();
    var columns = string.Join(", ", propertyNames.Select(x => $"[{x}]"));
    var values = string.Join(", ", propertyNames.Select(x => $"@{x}"));

    StringBuilder.AppendLine($"INSERT INTO {tableName} ({columns})").AppendLine($"VALUES ({values})");

    // Insert relies on this path: it passes an empty array, so only the statement text is written
    // and no values are added.
    if (models.IsNullOrEmpty())
    {
      return this;
    }

    _insertModels = models;

    return this;
  }

  /// <summary>
  /// Defines the WHERE predicate that utilizes the equals comparison operator.
  /// </summary>
  /// <param name="propertyAccessor">The expression to retrieve the property name from.</param>
  /// <param name="value">The value.</param>
  public SqlQueryBuilder<TModel> Where<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor, TProperty value) => Where(propertyAccessor, "=", value);

  /// <summary>
  /// Defines the WHERE predicate.
  /// </summary>
  /// <param name="propertyAccessor">The expression to retrieve the property name from.</param>
  /// <param name="compareOperator">A comparison operator that gets appended to the left side of the right expression.</param>
  /// <param name="value">The value.</param>
  public SqlQueryBuilder<TModel> Where<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor, string compareOperator, TProperty value)
  {
    var columnName = propertyAccessor.GetPropertyNameFromLambda();
    // The "pw_" prefix keeps this value apart from an update value for the same column, which uses
    // "pu_".
    var parameterName = $"pw_{columnName}";

    // A further predicate on the same column, such as an upper after a lower bound, gets a
    // numbered name, so the earlier value is kept.
    for (var index = 2; Parameters.ParameterNames.Contains(parameterName); index++)
    {
      parameterName = $"pw_{columnName}_{index}";
    }

    Parameters.Add(parameterName, value);

    return (SqlQueryBuilder<TModel>)WhereParameter(columnName, compareOperator, parameterName);
  }

  /// <summary>
  /// Defines the WHERE list predicate.
  /// </summary>
  /// <param name="propertyAccessor">The property accessor.</param>
  /// <param name="compareOperator">A comparison operator that gets appended to the left side of the right expression.</param>
  /// <param name="models">The models.</param>
  public SqlQueryBuilder<TModel> WhereList<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor, string compareOperator, TModel[] models)
  {
    var columnName = propertyAccessor.GetPropertyNameFromLambda();

    // The placeholder is named after the bare column, with no prefix, and holds that property's
    // values from the models passed here, as a list that Dapper expands, e.g. for IN.
    Parameters.Add(columnName, models.Select(propertyAccessor.Compile()).ToList());

    return (SqlQueryBuilder<TModel>)WhereParameter(columnName, compareOperator, columnName);
  }

  /// <summary>
  /// Defines the GROUP BY clause.
  /// </summary>
  /// <param name="propertyAccessors">The columns to group by.</param>
  public SqlQueryBuilder<TModel> GroupBy<TProperty>(params Expression<Func<TModel, TProperty>>[] propertyAccessors)
  {
    // With accessors for A and B this writes "GROUP BY [A]" and then ", [B]"; with no accessors
    // nothing is written.
    var idx = 0;

    foreach (var propertyAccessor in propertyAccessors)
    {
      var propertyName = propertyAccessor.GetPropertyNameFromLambda();
      var stringToAppend = idx == 0 ? $"GROUP BY [{propertyName}]" : $", [{propertyName}]";
      StringBuilder.AppendLine(stringToAppend);
      idx++;
    }

    return this;
  }

  /// <summary>
  /// Gets the model property names.
  /// </summary>
  protected static string[] GetPropertyNames()
  {
    // The cache key is the model's full type name, compared without regard to case.
    var modelFullName = (typeof(TModel).FullName)!;

    if (ModelPropertyNames.TryGetValue(modelFullName, out var names))
    {
      return names;
    }

    var propertyNames = typeof(TModel).GetProperties(BindingFlags.Public | BindingFlags.Instance)
      .Select(static x => x.Name)
      .ToArray();

    // If two threads miss the cache at the same time, both reflect, TryAdd keeps the first array,
    // and each caller returns its own array with the same names.
    ModelPropertyNames.TryAdd(modelFullName, propertyNames);

    return propertyNames;
  }

  /// <summary>
  /// Being a static field of a generic class, each closed SqlQueryBuilder&lt;TModel&gt; type has
  /// its own dictionary, so it only ever holds the entry for that TModel.
  /// </summary>
  private static readonly ConcurrentDictionary<string, string[]> ModelPropertyNames = new(StringComparer.OrdinalIgnoreCase);
}
