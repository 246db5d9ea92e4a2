/*
 * Holds the tenant handle and a mapping Proxy built from it, which every derived processor shares.
 * It exposes the tenant's address and account libraries, and it looks up the ERP language for a
 * shop locale with one SQL query over the connection that Base provides.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;
using logicbase.Common.DataAccess.Extensions;
using logicbase.OfficeLine.Common;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.BaseServices
{
    /// <summary>What every processor works with: the tenant, its mappings and its account and address libraries.</summary>
    public abstract class ServiceBase : Base
    {
        protected ServiceBase(IOfficeLine officeLine)
        {
            OfficeLine = officeLine;
            MappingProviderProxy = new Proxy(officeLine);
        }

        public IOfficeLine OfficeLine { get; }

        public Proxy MappingProviderProxy { get; }

        /// <summary>
        /// The cast requires OfficeLine to be an OfficeLineData; any other IOfficeLine
        /// implementation throws InvalidCastException here, and the same holds for AccountLibrary.
        /// </summary>
        public AddressLibrary AddressLibrary => ((OfficeLineData)OfficeLine).AddressLibrary;

        public AccountLibrary AccountLibrary => ((OfficeLineData)OfficeLine).AccountLibrary;

        /// <summary>The ERP language mapped to the shop's locale (SC_Config_LocaleMappings), or <c>null</c>.</summary>
        public string GetLanguage(string locale, short shopId)
        {
            // A blank locale returns null before any connection is opened.
            if (string.IsNullOrWhiteSpace(locale))
            {
                return null;
            }

            // The connection is opened for each call and closed in finally, even when the query
            // throws.
            OpenConnection();
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    // The row is filtered by shop, tenant (Mandant.Id) and locale; TOP 1 picks one
                    // row if several match.
                    command.CommandText = "SELECT TOP 1 [Sprache] FROM [SC_Config_LocaleMappings] WITH (READUNCOMMITTED) WHERE [ShopId] = @ShopId AND [Mandant] = @Mandant AND [Locale] = @Locale";
                    command.AppendInt16Parameter("ShopId", shopId);
                    command.AppendInt16Parameter("Mandant", Mandant.Id);
                    command.AppendStringParameter("Locale", locale);
                    // The "as string" cast gives null when there is no row or the value is DBNull,
                    // and whitespace also becomes null; otherwise the value is trimmed, so "DE "
                    // becomes "DE".
                    var language = command.ExecuteScalar() as string;
                    return string.IsNullOrWhiteSpace(language) ? null : language.Trim();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
