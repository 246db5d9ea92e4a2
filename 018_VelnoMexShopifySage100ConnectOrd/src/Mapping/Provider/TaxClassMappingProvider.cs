/*
 * Caches tax-class mapping rows keyed by TaxClassId as ProcessMapping receives them from the
 * reader. Get answers from the cache and, for an id it has never seen, inserts a row holding only
 * Mandant and TaxClassId into the configuration table and caches null, so that insert runs once
 * per provider instance.
 */
using System.Collections.Generic;
using System.Data.Common;

using logicbase.Common.DataAccess.Extensions;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    public class TaxClassMappingProvider : MappingProviderBase
    {
        public override string LookupCommand => base.LookupCommand + " ORDER BY [TaxClassId]";

        public override string TableName => "SC_Config_TaxClassMapping";

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16("Mandant");
            var taxClassId = reader.GetInt16("TaxClassId");
            // A row without a Steuerklasse is logged and cached as null, so Get returns null for
            // it without inserting again.
            if (reader.IsDBNull("Steuerklasse"))
            {
                Logger.Error(GetType().Name, "ProcessMapping", $"No tax class assigned to TaxClassId {taxClassId}");
                // Dictionary.Add throws if the same TaxClassId is read twice.
                _taxClassMappings.Add(taxClassId, null);
                return;
            }

            var steuerklasse = reader.GetInt16("Steuerklasse");

            var taxClassMapping = new TaxClassMapping(mandant, taxClassId, steuerklasse);
            _taxClassMappings.Add(taxClassId, taxClassMapping);
        }

        private readonly Dictionary<short, TaxClassMapping> _taxClassMappings = new Dictionary<short, TaxClassMapping>();

        public TaxClassMapping Get(short taxClassId)
        {
            if (_taxClassMappings.TryGetValue(taxClassId, out var taxClassMapping))
                return taxClassMapping;

            // The connection is opened only for the insert and closed in finally; if the insert
            // throws, nothing is cached and the next call tries again.
            OpenConnection();

            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO [SC_Config_TaxClassMapping] ([Mandant], [TaxClassId]) VALUES(@Mandant, @TaxClassId)";

                    command.AppendInt16Parameter("Mandant", MandantId);
                    command.AppendInt32Parameter("TaxClassId", taxClassId);

                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }

            // Caching null keeps later lookups for this id from inserting another row.
            _taxClassMappings.Add(taxClassId, null);
            return null;
        }
    }
}
