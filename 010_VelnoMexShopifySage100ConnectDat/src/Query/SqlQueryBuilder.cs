/*
 * Assembles SQL text for SELECT, INSERT … VALUES and DELETE statements in a StringBuilder, each
 * method appending a line and returning the builder so calls chain in the order the SQL should
 * read. Values to bind are gathered in a Dapper DynamicParameters object, exposed through
 * GetParameters and GetQueryParameter, while GetQueryCommand returns the text. One _where flag is
 * shared by every condition method, so the first condition starts with WHERE and later ones with
 * AND. From resolves table names through an optional view override registry.
 */
using System.Text;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

public class SqlQueryBuilder : IQueryBuilder
{
    protected StringBuilder StringBuilder { get; } = new();
    /// <summary>
    /// Derived builders may replace the whole collection through the protected setter.
    /// </summary>
    public DynamicParameters Parameters { get; protected set; } = new();
    private bool _where = false;
    private readonly IViewOverrideRegistry? _viewOverrideRegistry;

    public SqlQueryBuilder(IViewOverrideRegistry? viewOverrideRegistry = null)
    {
        _viewOverrideRegistry = viewOverrideRegistry;
    }

    /// <summary>
    /// The setter ORs the value in, so the flag can only be switched on; assigning false leaves it
    /// unchanged.
    /// </summary>
    protected bool WhereIsSet
    {
        get => _where;
        set => _where |= value;
    }

    /// <summary>
    /// Virtual so derived builders can return a different parameter object; GetQueryParameter goes
    /// through this override.
    /// </summary>
    public virtual object GetParameters()
    {
        return Parameters;
    }

    public object GetQueryParameter()
    {
        return GetParameters();
    }

    public string GetQueryCommand()
    {
        return ToString();
    }

    public SqlQueryBuilder Select(string columns, int? top = null)
    {
        // With top = 10 and columns "a, b" this gives "SELECT TOP(10) a, b"; a null top leaves TOP
        // out.
        if (top.HasValue)
        {
            StringBuilder.AppendLine($"SELECT TOP({top}) {columns}");
        }
        else
        {
            StringBuilder.AppendLine($"SELECT {columns}");
        }

        return this;
    }

    public SqlQueryBuilder SelectDistinct(string columns, int? top = null)
    {
        if (top.HasValue)
        {
            StringBuilder.AppendLine($"SELECT DISTINCT TOP({top}) {columns}");
        }
        else
        {
            StringBuilder.AppendLine($"SELECT DISTINCT {columns}");
        }

        return this;
    }

    public SqlQueryBuilder Select(params string[] columns)
    {
        return Select(string.Join(", ", columns));
    }

    public SqlQueryBuilder SelectDistinct(params string[] columns)
    {
        return SelectDistinct(string.Join(", ", columns));
    }

    public SqlQueryBuilder Select(ErpPrimaryKey primaryKey)
    {
        // Selects only the key's column names, in the order the key enumerates them.
        return Select(primaryKey.Select(x => x.Key).ToArray());
    }

    public SqlQueryBuilder SelectCount()
    {
        // Adds no FROM; the caller still has to call From.
        return Select("COUNT(0)");
    }

    public SqlQueryBuilder InsertInto(string tableName, params string[] columnNames)
    {
        StringBuilder.AppendLine($"INSERT INTO {tableName} ({string.Join(", ", columnNames)})");

        return this;
    }

    public SqlQueryBuilder InsertInto(ITable table)
    {
        // Columns are sorted ordinal-ignore-case and bracketed, just as Values sorts its keys, so
        // when the dictionary keys match the column names each value lines up with its column:
        // columns Qty and item give ([item], [Qty]) and VALUES (@pi_item, @pi_Qty).
        var columnNames = table.Columns.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Select(x => $"[{x.Name}]").ToArray();

        return InsertInto(table.Name, columnNames);
    }

    public SqlQueryBuilder Values(Dictionary<string, object> parameters)
    {
        var paramsFormatted = parameters.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase).Select(x => ToParameterName(x.Key)).ToArray();
        var paramsConcatenated = string.Join(", ", paramsFormatted);
        
        StringBuilder.AppendLine($"VALUES ({paramsConcatenated})");

        // Binding is by name, so adding parameters in dictionary order rather than sorted order
        // does not matter.
        foreach (var (key, value) in parameters)
        {
             Parameters.Add(ToParameterName(key), value);
        }

        return this;
    }
    
    public SqlQueryBuilder Delete(string tableName, ErpPrimaryKey where)
    {
        StringBuilder.AppendLine($"DELETE {tableName}");

        // Emits WHERE only while no earlier condition has set _where; otherwise the key conditions
        // start with AND.
        return WhereParameter(where);
    }
    
    public SqlQueryBuilder SelectRowCount()
    {
        // @@ROWCOUNT reports rows affected by the statement before it in the same batch.
        StringBuilder.AppendLine("SELECT @@ROWCOUNT");

        return this;
    }

    public SqlQueryBuilder From(string tableName, bool noLock = true)
    {
        // Apply view override if available
        var effectiveTableName = _viewOverrideRegistry?.ResolveEffectiveViewName(tableName) ?? tableName;
        // Falls back to the given name when there is no registry or it resolves to null.
        StringBuilder.Append($"FROM {effectiveTableName}");
        
        if (noLock)
        {
            StringBuilder.Append(" (NOLOCK)");
        }
        
        StringBuilder.AppendLine();

        return this;
    }

    private SqlQueryBuilder Where(string? tableName, string column, string compareOperator, object value)
    {
        var conj = !_where ? "WHERE" : "AND";
        
        if (string.IsNullOrWhiteSpace(tableName))
        {
            StringBuilder.AppendLine($"{conj} [{column}] {compareOperator} {value}");
        }
        else
        {
            StringBuilder.AppendLine($"{conj} {tableName}.[{column}] {compareOperator} {value}");
        }
        
        _where = true;
        return this;
    }

    /// <summary>
    /// Binds nothing; paramName is given without "@" and its value must be added to Parameters
    /// separately, unlike the next overload.
    /// </summary>
    public SqlQueryBuilder WhereParameter(string column, string compareOperator, string paramName)
    {
        var conj = !_where ? "WHERE" : "AND";
        
        StringBuilder.AppendLine($"{conj} [{column}] {compareOperator} @{paramName}");
        
        _where = true;
        return this;
    }
    
    public SqlQueryBuilder WhereParameter(string column, string compareOperator, string paramName, object value)
    {
        var conj = !_where ? "WHERE" : "AND";
        
        StringBuilder.AppendLine($"{conj} [{column}] {compareOperator} @{paramName}");
        Parameters.Add(paramName, value);
        
        _where = true;
        return this;
    }
    
    public SqlQueryBuilder WhereParameter(PrimaryKey primaryKey, string? tableName = null)
    {
        foreach (var (key, value) in primaryKey)
        {
            // Key "ItemCode" gives "WHERE [ItemCode] = @pItemCode", or "t.[ItemCode]" when
            // tableName is "t", and binds "@pItemCode" to the key's value.
            var paramId = $"@p{key}";

            Where(tableName, key, "=", paramId);
            Parameters.Add(paramId, value);
        }

        return this;
    }
    public SqlQueryBuilder WhereColumn(string column, string compareOperator, string columnName)
    {
        // Compares two columns directly; no parameter is added.
        var conj = !_where ? "WHERE" : "AND";
        
        StringBuilder.AppendLine($"{conj} [{column}] {compareOperator} [{columnName}]");
        
        _where = true;
        return this;
    }

    public SqlQueryBuilder WhereNull(string column)
    {
        var conj = !_where ? "WHERE" : "AND";
        
        StringBuilder.AppendLine($"{conj} [{column}] IS NULL");
        
        _where = true;
        return this;
    }
    
    /// <summary>
    /// Raw text does not set _where, so a hand-written WHERE here is not known to the condition
    /// methods.
    /// </summary>
    public SqlQueryBuilder AppendLine(string line)
    {
        StringBuilder.AppendLine(line);
        
        return this;
    }
    
    public SqlQueryBuilder Append(string line)
    {
        StringBuilder.Append(line);
        
        return this;
    }

    internal static string ToParameterName(string parameter)
    {
        // "Qty" becomes "@pi_Qty"; Values uses this for both the VALUES list and the bound names
        // so the two match.
        return $"@pi_{parameter}";
    }

    /// <summary>
    /// Nothing is cleared, so repeated calls return the same accumulated text.
    /// </summary>
    public override string ToString() => StringBuilder.ToString();
}
