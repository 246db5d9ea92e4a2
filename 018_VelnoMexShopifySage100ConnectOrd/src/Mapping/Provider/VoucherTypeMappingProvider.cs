/*
 * Caches voucher type mappings keyed by Steuerklasse. The lookup joins each configuration row of
 * the current Mandant with its surcharge type and that surcharge's article to get Zuschlagsart,
 * Erloescode, the sales account and the tax class. Get returns a cached entry or, for an unknown
 * Steuerklasse, inserts a row with only Mandant and Steuerklasse and caches null, so the insert
 * happens once per provider instance.
 */
using System.Collections.Generic;
using System.Data.Common;

using logicbase.Common.DataAccess.Extensions;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    public class VoucherTypeMappingProvider : MappingProviderBase
    {
        public override string TableName { get; } = "SC_Config_VoucherTypeMappings";

        /// <summary>
        /// The outer LEFT JOIN keeps configuration rows that have no matching surcharge or article;
        /// for them the joined columns come back NULL. The nested INNER JOIN only attaches a
        /// surcharge type when its article exists.
        /// </summary>
        public override string LookupCommand => "SELECT [{0}].*, KHKZuschlagsarten.Zuschlagsart, KHKArtikel.Erloescode, KHKArtikel.SachkontoVK AS Sachkonto, KHKArtikel.Steuerklasse AS Steuerklasse " +
                                                "FROM [{0}] " +
                                                "LEFT JOIN KHKZuschlagsarten " +
                                                "  INNER JOIN KHKArtikel " +
                                                "    ON KHKZuschlagsarten.Mandant = KHKArtikel.Mandant " +
                                                "    AND KHKZuschlagsarten.Artikelnummer=KHKArtikel.Artikelnummer " +
                                                "  ON KHKZuschlagsarten.Mandant = [{0}].[Mandant] " +
                                                "  AND KHKZuschlagsarten.ZuschlagID = [{0}].[ZuschlagID] " +
                                                "WHERE [{0}].[Mandant] = @Mandant";

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16("Mandant");
            var steuerklasse = reader.GetInt16("Steuerklasse");
            // A row without ZuschlagId is logged and cached as null, so Get returns null for that
            // Steuerklasse without inserting.
            if (reader.IsDBNull("ZuschlagId"))
            {
                Logger.Error(GetType().Name, "ProcessMapping", $"No ZuschlagId assigned to Steuerklasse {steuerklasse}");
                // Dictionary.Add throws if the same Steuerklasse is read twice.
                _voucherTypeMappings.Add(steuerklasse, null);
                return;
            }

            var zuschlagId = reader.GetInt32("ZuschlagId");
            var zuschlagsart = reader.GetString("Zuschlagsart");
            var erloescode = reader.GetInt16("Erloescode");
            // A NULL sales account becomes an empty string.
            var sachkonto = reader.IsDBNull("Sachkonto") ? string.Empty : reader.GetString("Sachkonto");

            var voucherTypeMapping = new VoucherTypeMapping(mandant, zuschlagId, steuerklasse, zuschlagsart, erloescode, sachkonto);
            _voucherTypeMappings.Add(steuerklasse, voucherTypeMapping);
        }

        private readonly Dictionary<short, VoucherTypeMapping> _voucherTypeMappings = new Dictionary<short, VoucherTypeMapping>();

        public VoucherTypeMapping Get(short steuerklasse)
        {
            if (_voucherTypeMappings.TryGetValue(steuerklasse, out var voucherTypeMapping))
                return voucherTypeMapping;

            // The connection is opened only for the insert and closed in finally; if the insert
            // throws, nothing is cached.
            OpenConnection();

            try
            {
                using (var command = Connection.CreateCommand())
                {
                    // The new row supplies no ZuschlagID.
                    command.CommandText = "INSERT INTO [SC_Config_VoucherTypeMappings] ([Mandant], [Steuerklasse]) VALUES(@Mandant, @Steuerklasse)";

                    command.AppendInt16Parameter("Mandant", MandantId);
                    command.AppendInt32Parameter("Steuerklasse", steuerklasse);

                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }

            // Caching null keeps later lookups for this Steuerklasse from inserting another row.
            _voucherTypeMappings.Add(steuerklasse, null);
            return null;
        }
    }
}
