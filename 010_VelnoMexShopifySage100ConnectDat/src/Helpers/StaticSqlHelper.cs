/*
 * Runs SQL Server commands for an IDatabaseContext and reads schema metadata from the sys catalog
 * views. Every public execute, scalar, table and data-set call goes through
 * ExecuteCommandWithCleanupAsync. That method opens a fresh connection from the context's
 * connection string, binds it to the command, runs the supplied action, and detaches the
 * connection afterwards so the command object can be reused. When withLocking is set, the action
 * runs under a SemaphoreSlim chosen from the context's TableLocks by finding a table key inside
 * the command text. The schema helpers build parameterised catalog queries and map the rows into
 * Column and IndexObject values.
 */
using System.Data;
using MsSqlClient = Microsoft.Data.SqlClient;
using VelnoMex.Harness.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public static class StaticSqlHelper
{
    private const string GetTableDefinitionCommand =
    """
    SELECT
    	c.[name] 'ColumnName',
    	t.[name] 'DataType',
        ut.[name] as 'UserDataType',
    	c.[max_length] 'MaxLength',
    	c.[precision] 'Precision',
    	c.[scale] 'Scale',
    	ISNULL(i.[is_primary_key], 0) 'PrimaryKey',
    	c.[is_nullable] AS 'Nullable',
    	dc.[definition] as 'DefaultValue'
    FROM sys.columns c
    INNER JOIN sys.types t
    	ON c.system_type_id = t.system_type_id
    	AND t.system_type_id = t.user_type_id
    INNER JOIN sys.types ut
    	ON c.system_type_id = ut.system_type_id
    	AND c.user_type_id = ut.user_type_id
    LEFT JOIN sys.index_columns ic
    	INNER JOIN sys.indexes i
    		ON  ic.object_id = i.object_id
    		AND ic.index_id = i.index_id
    		AND i.is_primary_key = 1
    	ON c.object_id = ic.object_id
    	AND c.column_id = ic.column_id
    LEFT JOIN sys.default_constraints dc
    	ON	dc.parent_object_id = c.object_id
    	AND	dc.parent_column_id = c.column_id
    WHERE c.object_id = OBJECT_ID(@TableName)
    ORDER BY c.column_id
    """;

    /// <summary>
    /// Lists the names of the table's non-primary-key indexes. The type &gt; 0 filter leaves out
    /// the heap entry that sys.indexes holds for a table without a clustered index.
    /// </summary>
    private const string GetIndicesCommand =
    """
    SELECT name 'Name'
    FROM sys.indexes
    WHERE
    	type > 0
    AND	is_primary_key = 0
    AND	object_id = OBJECT_ID(@TableName)
    ORDER BY name
    """;

    /// <summary>
    /// Yields one row per key or included column of the named non-primary-key index. IsClustered is
    /// 1 for index type 1, 0 for type 2, and NULL for any other index type.
    /// </summary>
    private const string GetIndexDetailsCommand =
    """
    SELECT
    	CASE i.type
    		WHEN 1 THEN 1
    		WHEN 2 THEN 0
    	END 'IsClustered',
    	i.is_unique 'IsUnique',
    	ic.is_included_column 'IsIncludedColumn',
    	c.name 'Name'
    FROM sys.indexes i
    INNER JOIN sys.index_columns ic
    	ON	ic.object_id = i.object_id
    	AND	ic.index_id = i.index_id
    INNER JOIN sys.tables t
    	ON	t.object_id = i.object_id
    INNER JOIN sys.columns c
    	ON	c.object_id = ic.object_id
    	AND	c.column_id = ic.column_id
    WHERE
    	i.object_id = OBJECT_ID(@TableName)
    AND	i.name = @IndexName
    AND	i.is_primary_key = 0
    """;

    /// <summary>
    /// Keyed by target type, each list holds the source types that convert to that target
    /// implicitly. For example, int accepts short, so a short column satisfies an int requirement,
    /// while short accepts only byte.
    /// </summary>
    private static readonly Dictionary<Type, List<Type>> ValidImplicitCasts =
        new Dictionary<Type, List<Type>>
        {
            {typeof(decimal),new List<Type> {typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(int),typeof(uint),typeof(long),typeof(ulong),typeof(char)}},
            {typeof(double),new List<Type> {typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(int),typeof(uint),typeof(long),typeof(ulong),typeof(char),typeof(float)}},
            {typeof(float),new List<Type> {typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(int),typeof(uint),typeof(long),typeof(ulong),typeof(char),typeof(float)}},
            {typeof(ulong),new List<Type> {typeof(byte),typeof(ushort),typeof(uint),typeof(char)}},
            {typeof(long),new List<Type> {typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(int),typeof(uint),typeof(char)}},
            {typeof(uint),new List<Type> {typeof(byte),typeof(ushort),typeof(char)}},
            {typeof(int),new List<Type> {typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(char)}},
            {typeof(ushort),new List<Type> {typeof(byte),typeof(char)}},
            {typeof(short),new List<Type> {typeof(byte)}}
        };

    /// <summary>
    /// The connection is created per call and disposed by the await using block, so no connection
    /// outlives the call. On any failure, a pending transaction on the command is rolled back and
    /// the command is cancelled, each in its own try so an error there cannot replace the original
    /// exception, which is rethrown. The finally block closes and unbinds the connection, including
    /// on the early return of the locked path.
    /// </summary>
    private static async Task ExecuteCommandWithCleanupAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, Func<Task> action, bool withLocking = false)
    {
        await using (var connection = new MsSqlClient.SqlConnection(databaseContext.DatabaseConnection.ConnectionString))
        {
            command.Connection = connection;
            await connection.OpenAsync();
            try
            {
                if (withLocking)
                {
                    await ExecuteWithLockAsync(command.CommandText, databaseContext.TableLocks, action);
                    return;
                }

                await action();
            }
            catch
            {
                try
                {
                    if (command.Transaction != null)
                    {
                        command.Transaction.Rollback();
                    }
                }
                catch { }
                try
                {
                    command.Cancel();
                }
                catch { }

                throw;
            }
            finally
            {
                await command.Connection!.CloseAsync();
                command.Connection = null;
            }
        }
    }

    private static async Task ExecuteWithLockAsync(string commandText, IReadOnlyDictionary<String, SemaphoreSlim> tableLocks, Func<Task> action)
    {
        await LockHelper.ExecuteWithLockAsync(DetermineLockObject(commandText, tableLocks), action);
    }

    private static async Task EnterLockAsync(string commandText, IReadOnlyDictionary<String, SemaphoreSlim> tableLocks)
    {
        // Throws when LockHelper.RequestLockAsync reports false for the timeout argument 10000.
        // After a successful entry, the caller must call ExitLock with the same command text to
        // release the semaphore.
        if (!await LockHelper.RequestLockAsync(DetermineLockObject(commandText, tableLocks), 10000))
        {
            throw new Exception("Locking failed");
        }
    }

    private static void ExitLock(string commandText, IReadOnlyDictionary<String, SemaphoreSlim> tableLocks)
    {
        LockHelper.FreeLock(DetermineLockObject(commandText, tableLocks));
    }

    /// <summary>
    /// Returns the semaphore of the first TableLocks key, in the dictionary's enumeration order,
    /// that appears anywhere in the command text, ignoring case. A command that contains no key
    /// throws InvalidOperationException, so every table touched with withLocking must be registered
    /// in TableLocks.
    /// </summary>
    private static SemaphoreSlim DetermineLockObject(string sqlCommand, IReadOnlyDictionary<String, SemaphoreSlim> tableLocks)
    {
        if (tableLocks == null)
        {
            throw new ArgumentNullException(nameof(tableLocks));
        }

        foreach (var kvp in tableLocks)
        {
            if (sqlCommand.IndexOf(kvp.Key, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return kvp.Value;
            }
        }

        throw new InvalidOperationException("Unable to get table lock for '" + sqlCommand + "'!");
    }

    /// <summary>
    /// Wraps the raw text in a new SqlCommand, so no parameters can be supplied through this
    /// overload.
    /// </summary>
    public static async Task ExecuteNonQueryAsync(IDatabaseContext databaseContext, string command, bool withLocking = false)
    {
        var sqlCommand = new MsSqlClient.SqlCommand(command);
        await ExecuteCommandWithCleanupAsync(databaseContext, sqlCommand, async () =>
        {
            await sqlCommand.ExecuteNonQueryAsync();
        }, withLocking);
    }

    public static async Task ExecuteNonQueryAsync(this IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking = false)
    {
        await ExecuteCommandWithCleanupAsync(databaseContext, command, async () =>
        {
            await command.ExecuteNonQueryAsync();
        }, withLocking);
    }

    public static async Task<object?> ExecuteScalarAsync(IDatabaseContext databaseContext, string command, bool withLocking = false)
    {
        object? result = null;
        var sqlCommand = new MsSqlClient.SqlCommand(command);
        await ExecuteCommandWithCleanupAsync(databaseContext, sqlCommand, async () =>
        {
            result = await sqlCommand.ExecuteScalarAsync();
        }, withLocking);

        return result;
    }

    public static async Task<object?> ExecuteScalarAsync(this IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking = false)
    {
        object? result = null;
        await ExecuteCommandWithCleanupAsync(databaseContext, command, async () =>
        {
            result = await command.ExecuteScalarAsync();
        }, withLocking);

        return result;
    }

    /// <summary>
    /// ExecuteScalar yields DBNull.Value for a SQL NULL, and the pattern match only accepts a boxed
    /// value of exactly TValue, so both cases fall to defaultValue. For example, an int result
    /// requested as long returns defaultValue rather than a converted number.
    /// </summary>
    public static async Task<TValue> ExecuteScalarAsync<TValue>(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking = false, TValue defaultValue = default!)
    {
        var result = await ExecuteScalarAsync(databaseContext, command, withLocking);

        return result switch { null => defaultValue, TValue value => value, _ => defaultValue };
    }

    public static async Task<DataTable> GetDataTableAsync(this IDatabaseContext databaseContext, string command, bool withLocking = false)
    {
        return await GetDataTableAsync(databaseContext, new MsSqlClient.SqlCommand(command), withLocking, CultureInfo.InvariantCulture);
    }

    public static async Task<DataTable> GetDataTableAsync(this IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking = false)
    {
        return await GetDataTableAsync(databaseContext, command, withLocking, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The adapter's Fill runs synchronously inside the action, which then returns a completed
    /// task. The table's Locale is set before filling, and the other overloads pass the invariant
    /// culture.
    /// </summary>
    public static async Task<DataTable> GetDataTableAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking, CultureInfo cultureInfo)
    {
        var dataTable = new DataTable("DataTable");
        await ExecuteCommandWithCleanupAsync(databaseContext, command, () => 
        {
            var sqlDataAdapter = new MsSqlClient.SqlDataAdapter(command);
            dataTable.Locale = cultureInfo;
            sqlDataAdapter.Fill(dataTable);
            sqlDataAdapter.Dispose();

            return Task.CompletedTask;
        }, withLocking);

        return dataTable;
    }

    public static async Task<DataSet> GetDataSetAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking = false)
    {
        return await GetDataSetAsync(databaseContext, command, withLocking, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Follows the same flow as GetDataTableAsync, but Fill adds one table to the set for each
    /// result set the command returns.
    /// </summary>
    public static async Task<DataSet> GetDataSetAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, bool withLocking, CultureInfo cultureInfo)
    {
        var dataSet = new DataSet();
        await ExecuteCommandWithCleanupAsync(databaseContext, command, () =>
        {
            var sqlDataAdapter = new MsSqlClient.SqlDataAdapter(command);
            dataSet.Locale = cultureInfo;
            sqlDataAdapter.Fill(dataSet);
            sqlDataAdapter.Dispose();

            return Task.CompletedTask;
        }, withLocking);

        return dataSet;
    }

    /// <summary>
    /// When columnName is null, the first column of the result is used, which requires the result
    /// to have at least one column.
    /// </summary>
    public static async Task<IList<T>> GetListAsync<T>(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, string? columnName = null, bool withLocking = false)
    {
        var dt = await GetDataTableAsync(databaseContext, command, withLocking);
        columnName ??= dt.Columns[0].ColumnName;

        return GetList<T>(dt, columnName);
    }

    /// <summary>
    /// Returns an empty list for an empty or unknown column name. Otherwise each row's value is
    /// converted with ToType and cast through dynamic so the runtime conversion to T is applied.
    /// </summary>
    private static IList<T> GetList<T>(DataTable dataTable, string columnName)
    {
        var lst = new List<T>();
        if (string.IsNullOrEmpty(columnName) || !dataTable.Columns.Contains(columnName))
        {
            return lst;
        }

        foreach (DataRow row in dataTable.Rows)
        {
            lst.Add((dynamic)row.ToObject(columnName).ToType(typeof(T)));
        }

        return lst;
    }

    /// <summary>
    /// Both DbType values are mapped to CLR types first. A match is accepted in three stages:
    /// direct assignability, then the ValidImplicitCasts table keyed by the required type, then a
    /// public static op_Implicit or op_Explicit on the original type that returns the required
    /// type.
    /// </summary>
    public static bool IsValidDbType(DbType type, DbType requiredType)
    {
        var origTyp = type.ToType();
        var reqTyp = requiredType.ToType();

        if (reqTyp.IsAssignableFrom(origTyp))
        {
            return true;
        }
        if (ValidImplicitCasts.ContainsKey(reqTyp))
        {
            if (ValidImplicitCasts[reqTyp].Contains(origTyp))
            {
                return true;
            }
        }

        return origTyp.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Any(m => m.ReturnType == reqTyp && (m.Name == "op_Implicit" || m.Name == "op_Explicit"));
    }

    /// <summary>
    /// These public wrappers let callers lock by a command's text without executing it. Calls to
    /// EnterLockAsync and ExitLock must be paired by the caller.
    /// </summary>
    public static async Task ExecuteWithLockAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command, Func<Task> action)
    {
        await ExecuteWithLockAsync(command.CommandText, databaseContext.TableLocks, action);
    }

    public static async Task EnterLockAsync(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command)
    {
        await EnterLockAsync(command.CommandText, databaseContext.TableLocks);
    }

    public static void ExitLock(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command)
    {
        ExitLock(command.CommandText, databaseContext.TableLocks);
    }

    public static object DetermineLockObject(IDatabaseContext databaseContext, MsSqlClient.SqlCommand command)
    {
        return DetermineLockObject(command.CommandText, databaseContext.TableLocks);
    }

    /// <summary>
    /// Builds one Column per catalog row. The type name KHKBoolean is mapped to Bit, and varbinary
    /// to rowversion, before the DbType lookup, while dataType keeps the unmapped catalog name.
    /// </summary>
    public static async Task<IEnumerable<IColumn>> GetTableDefinitionAsync(IDatabaseContext databaseContext, string tableName)
    {
        var command = new MsSqlClient.SqlCommand(GetTableDefinitionCommand);
        command.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = tableName;

        var dt = await GetDataTableAsync(databaseContext, command);
        var columns = new List<IColumn>();
        foreach (DataRow dr in dt.Rows)
        {
            var name = dr.ToString("ColumnName")!;
            var sqlType = dr.ToString("DataType")!;
            var userSqlType = dr.ToString("UserDataType")!;
            var dataType = dr.ToString("DataType")!;
            if (sqlType == "KHKBoolean")
            {
                sqlType = "Bit";
            }
            if (sqlType == "varbinary")
            {
                sqlType = "rowversion";
            }
            var dbType = sqlType.ToDbType();
            // sys.columns reports max_length in bytes. For text and ntext the length is forced to
            // 0, and for nchar and nvarchar it is halved to characters, so nvarchar(50) with
            // max_length 100 becomes 50.
            var length = dr.ToInt16("MaxLength");
            if (sqlType == "text" || sqlType == "ntext")
            {
                length = 0;
            }
            if (sqlType == "nchar" || sqlType == "nvarchar")
            {
                length = (short)(length / 2);
            }
            var precision = dr.ToByte("Precision").GetValueOrDefault();
            var scale = dr.ToByte("Scale").GetValueOrDefault();
            var primary = dr.ToBoolean("PrimaryKey");
            var nullable = dr.ToBoolean("Nullable");
            var defaultValue = dr.ToString("DefaultValue");
            // An empty default definition is stored as null so callers only need to test for null.
            if (string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = null;
            }

            columns.Add(new Column(tableName, name, dbType, dataType, userSqlType, length, precision, scale, primary, nullable, defaultValue));
        }

        return columns;
    }

    /// <summary>
    /// A null value always becomes NULL, and an empty string becomes NULL unless allowEmptyString
    /// is true. Other values are wrapped in single quotes with embedded quotes doubled, plus an N
    /// prefix when unicode is true, so it's becomes N'it''s'.
    /// </summary>
    public static string ToSqlString(string? value, bool allowEmptyString = false, bool unicode = true)
    {
        if (string.IsNullOrEmpty(value) && (value == null || !allowEmptyString))
        {
            return "NULL";
        }
        return (unicode ? "N" : "") + "'" + value!.Replace("'", "''") + "'";
    }

    public static async Task<IEnumerable<string>> GetIndexListAsync(IDatabaseContext databaseContext, string tableName)
    {
        var command = new MsSqlClient.SqlCommand(GetIndicesCommand);
        command.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = tableName;

        var dt = await GetDataTableAsync(databaseContext, command);
        var lst = new List<string>();
        foreach (DataRow dr in dt.Rows)
        {
            lst.Add(dr.ToString("Name")!);
        }

        return lst;
    }

    /// <summary>
    /// Returns null when no rows match. The index-level flags repeat on every row and are simply
    /// overwritten on each pass, while each column name goes to IncludedColumns or Columns
    /// according to its IsIncludedColumn flag.
    /// </summary>
    public static async Task<IndexObject?> GetIndexAsync(IDatabaseContext databaseContext, string tableName, string indexName)
    {
        var command = new MsSqlClient.SqlCommand(GetIndexDetailsCommand);
        command.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = tableName;
        command.Parameters.Add("@IndexName", SqlDbType.NVarChar, 128).Value = indexName;

        var dt = await GetDataTableAsync(databaseContext, command);
        if (dt.Rows.Count <= 0)
        {
            return null;
        }

        var index = new IndexObject { Clustered = false, Unique = false, Columns = new List<string>(), IncludedColumns = new List<string>() };
        foreach (DataRow dr in dt.Rows)
        {
            index.Clustered = dr.ToBoolean("IsClustered");
            index.Unique = dr.ToBoolean("IsUnique");
            var name = dr.ToString("Name")!;
            (dr.ToBoolean("IsIncludedColumn") ? index.IncludedColumns : index.Columns).Add(name);
        }

        return index;
    }

    /// <summary>
    /// Holds the shape of one secondary index as read by GetIndexAsync.
    /// </summary>
    public class IndexObject
    {
        public bool Clustered { get; set; }

        public bool Unique { get; set; }

        public List<string> Columns { get; set; } = new List<string>();

        public List<string> IncludedColumns { get; set; } = new List<string>();
    }
}
