// Stand-in for logicbase.Common.DataAccess.Extensions (partner library of the ERP, not served):
// a small working replacement of the DbCommand parameter and DbDataReader helpers the order service calls.
using System.Data;
using System.Data.Common;

namespace logicbase.Common.DataAccess.Extensions
{
    public static class DataAccessExtensions
    {
        public static DbParameter AppendInt16Parameter(this DbCommand command, string name, short? value) => Append(command, name, DbType.Int16, value);

        public static DbParameter AppendInt32Parameter(this DbCommand command, string name, int? value) => Append(command, name, DbType.Int32, value);

        public static DbParameter AppendStringParameter(this DbCommand command, string name, string value) => Append(command, name, DbType.String, value);

        public static DbParameter AppendBooleanParameter(this DbCommand command, string name, bool? value) => Append(command, name, DbType.Boolean, value);

        public static DbParameter AppendDecimalParameter(this DbCommand command, string name, decimal? value) => Append(command, name, DbType.Decimal, value);

        private static DbParameter Append(DbCommand command, string name, DbType type, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name.StartsWith("@") ? name : "@" + name;
            parameter.DbType = type;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter;
        }

        public static bool IsDBNull(this DbDataReader reader, string name) => reader.IsDBNull(reader.GetOrdinal(name));

        /// <summary>The column's text; <c>null</c> for a database NULL.</summary>
        public static string GetString(this DbDataReader reader, string name) => reader.IsDBNull(name) ? null : Convert.ToString(reader[name]);

        public static short GetInt16(this DbDataReader reader, string name) => Convert.ToInt16(reader[name]);

        public static int GetInt32(this DbDataReader reader, string name) => Convert.ToInt32(reader[name]);

        public static decimal GetDecimal(this DbDataReader reader, string name) => Convert.ToDecimal(reader[name]);

        /// <summary>A bit column, or a number where any value but 0 is true (the ERP writes -1).</summary>
        public static bool GetBoolean(this DbDataReader reader, string name)
        {
            var value = reader[name];
            return value is bool flag ? flag : Convert.ToInt64(value) != 0;
        }

        public static short? GetNullableInt16(this DbDataReader reader, string name) => reader.IsDBNull(name) ? null : reader.GetInt16(name);

        public static int? GetNullableInt32(this DbDataReader reader, string name) => reader.IsDBNull(name) ? null : reader.GetInt32(name);
    }
}
