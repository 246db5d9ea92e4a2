/*
 * Caches dispatch-label mappings for the tenant, keyed by label alone. A row missing Versand or
 * Lieferbedingung is still cached, but with a null value. Get serves known labels from the cache.
 * For an unseen label, Get inserts a row with only Mandant and the label into the table, caches
 * null for it and returns null. Callers must therefore handle null for both unknown and incomplete
 * labels.
 */
#pragma warning disable IDE1006
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    /// <summary>
    /// Mapping of dispatch labels to <see cref="DispatchTypeMapping"/>
    /// Access is cached; an unknown label is inserted into the mapping table immediately.
    /// </summary>
    public class DispatchTypeMappingProvider : MappingProviderBase
    {
        /// <summary>
        /// A null value means the label exists in the table but has no complete mapping.
        /// </summary>
        private readonly Dictionary<string, DispatchTypeMapping> _dispatchTypeMappings = new Dictionary<string, DispatchTypeMapping>();

        private const string ColMandant = "Mandant";
        private const string ColDispatchLabel = "DispatchLabel";
        private const string ColVersand = "Versand";
        private const string ColLieferbedingung = "Lieferbedingung";

        public override string TableName
        {
            get { return "SC_Config_DispatchTypeMapping"; }
        }

        public override string LookupCommand
        {
            get { return base.LookupCommand + " ORDER BY [DispatchLabel]"; }
        }

        public override void ProcessMapping(DbDataReader reader)
        {
            var mandant = reader.GetInt16(ColMandant);
            // A NULL label is stored under the empty string.
            var dispatchLabel = reader.IsDBNull(ColDispatchLabel) ? string.Empty : reader.GetString(ColDispatchLabel);

            if (reader.IsDBNull(ColVersand) || reader.IsDBNull(ColLieferbedingung))
            {
                Logger.Error(GetType().Name, "ProcessMapping", "No dispatch type assigned to DispatchType " + dispatchLabel);
                // Caching null keeps Get from inserting a second row for a label the table already
                // has. Add throws on a repeated label, and LoadMappings catches that and skips the
                // row.
                _dispatchTypeMappings.Add(dispatchLabel, null);
                return;
            }

            var versand = reader.GetString(ColVersand);
            var lieferbedingung = reader.GetString(ColLieferbedingung);

            var mapping = new DispatchTypeMapping(mandant, dispatchLabel, versand, lieferbedingung);
            _dispatchTypeMappings.Add(dispatchLabel, mapping);
        }

        public DispatchTypeMapping Get(string dispatchLabel)
        {
            DispatchTypeMapping dispatchTypeMapping;
            // Also succeeds for labels cached with a null value, so incomplete labels return null
            // here without touching the database.
            if (_dispatchTypeMappings.TryGetValue(dispatchLabel, out dispatchTypeMapping))
            {
                return dispatchTypeMapping;
            }

            // Insert Mapping Table
            OpenConnection();
            // The finally block closes the connection even if the insert fails. In that case
            // nothing is cached, so the next call for the label tries the insert again.
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO [SC_Config_DispatchTypeMapping] ([Mandant], [DispatchLabel]) VALUES (@Mandant, @DispatchLabel)";
                    command.AppendInt16Parameter(ColMandant, MandantId);
                    command.AppendStringParameter(ColDispatchLabel, dispatchLabel);
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }

            // Add Key to Cache
            _dispatchTypeMappings.Add(dispatchLabel, null);
            return null;
        }
    }
}
