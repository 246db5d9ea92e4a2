/*
 * Builds a SELECT statement for the table mapped to TModel by appending lines to the base
 * builder's query text, with each method returning the builder so calls chain. A caller starts
 * with one Select overload and then adds conditions. The private _whereIsSet flag makes the first
 * condition open with WHERE and every later one with AND. Values go into the base's parameter
 * collection and are referenced from the text by their parameter ids.
 */
using System.Linq.Expressions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

/// <summary>
/// Escape characters default to square brackets and, with the optional view override registry, are
/// passed straight to the base builder.
/// </summary>
public class SelectQueryBuilder<TModel>(
    string beginEscapeChar = "[", 
    string endEscapeChar = "]",
    IViewOverrideRegistry? viewOverrideRegistry = null) : BaseQueryBuilder<TModel>(beginEscapeChar, endEscapeChar, viewOverrideRegistry)
{
    /// <summary>
    /// Set by the private Where after its first condition and never reset, so one builder instance
    /// produces one WHERE clause.
    /// </summary>
    private bool _whereIsSet;

    public SelectQueryBuilder<TModel> Select(bool nolock = true)
    {
        var tableName = EscapeString(TableName);
        var columnNames = GetColumnNamesConcatenated(typeof(TModel));
        
        // The column list covers the mapped columns of TModel; nolock defaults to true, which
        // appends the " (NOLOCK)" table hint.
        QueryBuilder.AppendLine($"SELECT {columnNames} FROM {tableName}{(nolock ? " (NOLOCK)" : "")}");
        
        return this;
    }
    
    public SelectQueryBuilder<TModel> Select(params Expression<Func<TModel, object>>[] properties)
    {
        var tableName = EscapeString(TableName);
        // Each lambda is reduced to its property, mapped to the model's column name and escaped,
        // so two lambdas give two escaped names joined by ", ". A property that cannot be resolved
        // or mapped ends in a NullReferenceException.
        var columnNames = string.Join(", ", properties.Select(p => EscapeString(GetModelProperty(typeof(TModel), ExpressionHelpers.GetPropertyInfo(p)!.Name)!.ColumnName)));
        
        QueryBuilder
            .AppendLine($"SELECT {columnNames}")
            .AppendLine($"FROM {tableName} (NOLOCK)");
        
        return this;
    }
    public SelectQueryBuilder<TModel> Select(params string[] columnNames)
    {
        var tableName = EscapeString(TableName);
        // Names are joined exactly as given, without escaping, so callers supply any brackets
        // themselves.
        var columnNamesCommaDelim = string.Join(", ", columnNames);
        
        QueryBuilder
            .AppendLine($"SELECT {columnNamesCommaDelim}")
            .AppendLine($"FROM {tableName} (NOLOCK)");
        
        return this;
    }

    private SelectQueryBuilder<TModel> Where(string? tableName, string columnName, string compareOperator, object value)
    {
        var conj = !_whereIsSet ? "WHERE" : "AND";
        // The parameter is named "p" plus the column name, and the id returned by the base is what
        // goes into the SQL text.
        var paramId = AddParameter($"p{columnName}", value);

        if (string.IsNullOrWhiteSpace(tableName))
        {
            QueryBuilder.AppendLine($"{conj} {EscapeString(columnName)} {compareOperator} {paramId}");
        }
        else
        {
            // The table name is prefixed as given and is not escaped; only the column is.
            QueryBuilder.AppendLine($"{conj} {tableName}.{EscapeString(columnName)} {compareOperator} {paramId}");
        }
        
        _whereIsSet = true;
        return this;
    }
    
    public SelectQueryBuilder<TModel> Where(Expression<Func<TModel, object>> constraint, string compareOperator, object value)
    {
        var propertyInfo = ExpressionHelpers.GetPropertyInfo(constraint);
        if (propertyInfo == null)
        {
            throw new InvalidOperationException("Unable to get property info");
        }

        var modelProperty = GetModelProperty(typeof(TModel), propertyInfo.Name);
        if (modelProperty is null)
        {
            throw new NullReferenceException("Unable to get property info");
        }
        
        var columnName = modelProperty.ColumnName;
        
        return Where(null, columnName, compareOperator, value);
    }
    
    public SelectQueryBuilder<TModel> WhereParameter(PrimaryKey primaryKey, string? tableName = null)
    {
        foreach (var (key, value) in primaryKey)
        {
            var paramId = $"@p{key}";

            Where(tableName, key, "=", paramId);
            Parameters.Add(paramId, value);
        }

        return this;
    }
    
    /// <summary>
    /// Raw text does not touch _whereIsSet, so a hand-written WHERE line followed by Where still
    /// gets a second WHERE.
    /// </summary>
    public SelectQueryBuilder<TModel> AppendLine(string line)
    {
        QueryBuilder.AppendLine(line);
        
        return this;
    }
}
