namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Tools
{
    public static class SqlStringHelper
    {
        /// <summary>
        /// The value as a quoted SQL string literal with its quotes doubled; <c>NULL</c> for null.
        /// </summary>
        public static string ToSqlString(this string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }
    }
}
