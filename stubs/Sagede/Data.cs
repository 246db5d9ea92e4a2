// Plain stand-in for Sagede.OfficeLine.Data (Sage 100, not rebuilt): the tenant's data device with its
// lookups, ADO.NET commands and contact person entities, run over the DbConnection the host hands in.
using System.Data;
using System.Data.Common;
using Sagede.OfficeLine.Data.Entities.Main;

namespace Sagede.OfficeLine.Data
{
    public class GenericDevice
    {
        public GenericDevice(Func<DbConnection> connectionFactory)
        {
            ConnectionAdoNet = new ConnectionAdoNet(connectionFactory);
            Lookup = new Lookup(ConnectionAdoNet);
            Entities = new EntityManager(ConnectionAdoNet);
        }

        public ConnectionAdoNet ConnectionAdoNet { get; }

        public Lookup Lookup { get; }

        public EntityManager Entities { get; }
    }

    public enum GenericCommandType
    {
        Text
    }

    public class ConnectionAdoNet
    {
        private readonly Func<DbConnection> _connectionFactory;

        public ConnectionAdoNet(Func<DbConnection> connectionFactory) => _connectionFactory = connectionFactory;

        /// <summary>A new, closed connection to the tenant's database.</summary>
        public DbConnection CloneRealConnection() => _connectionFactory();

        public GenericCommand CreateCommand(GenericCommandType type, string sql, bool storedProcedure)
        {
            var connection = CloneRealConnection();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.CommandType = storedProcedure ? CommandType.StoredProcedure : CommandType.Text;
            return new GenericCommand(command);
        }
    }

    public class GenericCommand
    {
        private readonly DbCommand _command;

        public GenericCommand(DbCommand command) => _command = command;

        public void AppendInParameter(string name, Type type, object value)
        {
            var parameter = _command.CreateParameter();
            parameter.ParameterName = name.StartsWith("@") ? name : "@" + name;
            parameter.Value = value ?? DBNull.Value;
            _command.Parameters.Add(parameter);
        }

        /// <summary>Opens the connection; closing the reader closes it again.</summary>
        public GenericDataReader ExecuteReader()
        {
            if (_command.Connection.State != ConnectionState.Open)
                _command.Connection.Open();
            return new GenericDataReader(_command.ExecuteReader(CommandBehavior.CloseConnection));
        }
    }

    public class GenericDataReader : IDisposable
    {
        private readonly DbDataReader _reader;

        public GenericDataReader(DbDataReader reader) => _reader = reader;

        public bool Read() => _reader.Read();

        public string GetString(string name) => _reader[name] is DBNull ? null : Convert.ToString(_reader[name]);

        public int GetInt32(string name) => Convert.ToInt32(_reader[name]);

        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }

    /// <summary>Single-value reads: the first row's <c>field</c> of <c>table</c> where <c>where</c> holds.</summary>
    public class Lookup
    {
        private readonly ConnectionAdoNet _connection;

        public Lookup(ConnectionAdoNet connection) => _connection = connection;

        public string GetString(string field, string table, string where, string defaultValue)
        {
            var value = Read(field, table, where);
            return value == null ? defaultValue : Convert.ToString(value);
        }

        public int GetInt32(string field, string table, string where, int defaultValue)
        {
            var value = Read(field, table, where);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }

        public short GetInt16(string field, string table, string where, short defaultValue)
        {
            var value = Read(field, table, where);
            return value == null ? defaultValue : Convert.ToInt16(value);
        }

        private object Read(string field, string table, string where)
        {
            using var connection = _connection.CloneRealConnection();
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT TOP 1 {field} FROM {table} WHERE {where}";
            connection.Open();
            var value = command.ExecuteScalar();
            return value == null || value is DBNull ? null : value;
        }
    }

    /// <summary>Clause parameters of an entity query: column name and value.</summary>
    public class QueryParameterList : List<KeyValuePair<string, object>>
    {
        public void AddClauseParameter(string column, object value) => Add(new KeyValuePair<string, object>(column, value));
    }

    public class EntityManager
    {
        public EntityManager(ConnectionAdoNet connection) => Ansprechpartner = new AnsprechpartnerEntity(connection);

        public AnsprechpartnerEntity Ansprechpartner { get; }
    }

    public class AnsprechpartnerEntity
    {
        private readonly ConnectionAdoNet _connection;

        public AnsprechpartnerEntity(ConnectionAdoNet connection) => _connection = connection;

        public AnsprechpartnerItem CreateItem() => new AnsprechpartnerItem();

        /// <summary>The first contact person matching every clause parameter, or <c>null</c>.</summary>
        public AnsprechpartnerItem GetItem(QueryParameterList parameters)
        {
            using var connection = _connection.CloneRealConnection();
            using var command = connection.CreateCommand();
            var clauses = new List<string>();
            foreach (var (column, value) in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + clauses.Count;
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
                clauses.Add($"[{column}] = {parameter.ParameterName}");
            }

            command.CommandText = "SELECT TOP 1 [Mandant], [Adresse], [Nummer], [Vorname], [Nachname], [EMail] FROM [KHKAnsprechpartner] WHERE " + string.Join(" AND ", clauses);
            connection.Open();
            try
            {
                using var reader = command.ExecuteReader();
                if (!reader.Read())
                    return null;

                return new AnsprechpartnerItem
                {
                    Mandant = Convert.ToInt16(reader["Mandant"]),
                    Adresse = Convert.ToInt32(reader["Adresse"]),
                    Nummer = Convert.ToInt32(reader["Nummer"]),
                    Vorname = reader["Vorname"] as string,
                    Nachname = reader["Nachname"] as string,
                    EMail = reader["EMail"] as string
                };
            }
            catch (DbException e) when (e.Message.Contains("column", StringComparison.OrdinalIgnoreCase))
            {
                throw new KeyNotFoundException(e.Message, e);
            }
        }
    }
}
