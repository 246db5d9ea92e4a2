namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Data
{
    public static class TableHelper
    {
        /// <summary>The table that maps the shop's ids of an entity to the ERP's keys, e.g. SC_PrimaryKeys_Customer.</summary>
        public static string TablePrimaryKeys(string entity) => "SC_PrimaryKeys_" + entity;
    }
}
