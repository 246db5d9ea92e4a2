/*
 * FakeErpDatabase is a DbConnection whose commands run no SQL. Each execution passes the command
 * text and parameters to the function given to the constructor and serves the DataTable it
 * returns, or an empty table when it returns null. Open and Close only flip the reported state.
 * Beginning a transaction throws NotSupportedException.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>
/// A connection whose commands are answered by a function of their SQL text and parameters.
/// </summary>
internal sealed class FakeErpDatabase(Func<string, DbParameterCollection, DataTable?> answer) : DbConnection
{
    private readonly Func<string, DbParameterCollection, DataTable?> _answer = answer;
    private ConnectionState _state;

    public override string ConnectionString { get; set; } = "";
    public override string Database => "erp";
    public override string DataSource => "fake";
    public override string ServerVersion => "0";
    public override ConnectionState State => _state;
    public override void Open() => _state = ConnectionState.Open;
    public override void Close() => _state = ConnectionState.Closed;
    public override void ChangeDatabase(string databaseName) { }
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
    protected override DbCommand CreateDbCommand() => new Command(this);

    /// <summary>A table of one row with the given columns.</summary>
    public static DataTable Row(params (string Column, object Value)[] cells)
    {
        var table = new DataTable();
        // Each column takes the runtime type of its value, so a cell cannot be null and a test
        // must pass the exact type the reading code expects, as the (short) casts in the processor
        // tests do.
        foreach (var (column, value) in cells)
            table.Columns.Add(column, value.GetType());
        table.Rows.Add(cells.Select(cell => cell.Value).ToArray());
        return table;
    }

    private sealed class Command(FakeErpDatabase database) : DbCommand
    {
        /// <summary>
        /// The SqlCommand is held only for its parameter collection, so the answer function sees
        /// SqlParameter instances.
        /// </summary>
        private readonly SqlCommand _parameters = new();

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection? DbConnection { get; set; } = database;
        protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
        protected override DbTransaction? DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();
        /// <summary>
        /// Readers, non-queries and scalars all go through Answer; ExecuteNonQuery reports the
        /// table's row count, and ExecuteScalar returns the first cell, or null when there are no
        /// rows.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Answer().CreateDataReader();
        public override int ExecuteNonQuery() => Answer().Rows.Count;
        public override object? ExecuteScalar() => Answer() is { Rows.Count: > 0 } table ? table.Rows[0][0] : null;

        /// <summary>
        /// Answers come from the connection given to the constructor, not from the DbConnection
        /// property, so reassigning Connection does not change who answers.
        /// </summary>
        private DataTable Answer() => database._answer(CommandText, Parameters) ?? new DataTable();
    }
}
