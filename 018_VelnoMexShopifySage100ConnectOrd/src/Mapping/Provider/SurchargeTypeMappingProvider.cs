/*
 * Maps shop surcharge ids to Sage surcharge types and their article's revenue code, sales ledger
 * account and tax class, kept in a cache that ProcessMapping fills row by row. Get answers from
 * the cache and, for an unknown id, inserts an empty mapping row and caches null so the id is
 * written only once.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
	public class SurchargeTypeMappingProvider
		: MappingProviderBase
	{
		private readonly Dictionary<short, SurchargeTypeMapping> _surchargeTypeMappings = new Dictionary<short, SurchargeTypeMapping>();

		/// <summary>
		/// The LEFT JOIN keeps mapping rows that have no matching surcharge type or article; the
		/// inner join binds each surcharge type to its article first.
		/// </summary>
		public override string LookupCommand => "SELECT [{0}].*, KHKZuschlagsarten.Zuschlagsart, KHKArtikel.Erloescode, KHKArtikel.SachkontoVK AS Sachkonto, KHKArtikel.Steuerklasse AS Steuerklasse FROM [{0}] (NOLOCK) LEFT JOIN KHKZuschlagsarten (NOLOCK)   INNER JOIN KHKArtikel (NOLOCK)     ON KHKZuschlagsarten.Mandant = KHKArtikel.Mandant     AND KHKZuschlagsarten.Artikelnummer=KHKArtikel.Artikelnummer   ON KHKZuschlagsarten.Mandant = [{0}].[Mandant]   AND KHKZuschlagsarten.ZuschlagID = [{0}].[ZuschlagID] WHERE [{0}].[Mandant] = @Mandant ORDER BY [SurchargeId]";

		public override string TableName => "SC_Config_SurchargeTypeMapping";

		public override void ProcessMapping(DbDataReader reader)
		{
			var mandant = reader.GetInt16(StringConstants.Mandant);
            var surchargeId = reader.GetInt16(StringConstants.SurchargeId);

			// A row without ZuschlagID is cached as null, so Get returns null for it without
			// inserting a new row.
			if (reader.IsDBNull("ZuschlagID"))
			{
				Logger.Error(GetType().Name, nameof(ProcessMapping), $"No ZuschlagID assigned to SurchargeId {surchargeId}");
				_surchargeTypeMappings.Add(surchargeId, null);
				return;
			}

			var zuschlagID = reader.GetInt32("ZuschlagID");
			var sageZuschlagsart = reader.GetString("Zuschlagsart");
			var erloescode = reader.GetInt16("Erloescode");
			// A missing ledger account becomes an empty string, not null.
			var sachkonto = reader.IsDBNull("Sachkonto") ? string.Empty : reader.GetString("Sachkonto");
			var steuerklasse = reader.GetInt16("Steuerklasse");

			var surchargeTypeMapping
				= new SurchargeTypeMapping(
					mandant,
					surchargeId,
					zuschlagID,
					sageZuschlagsart,
					erloescode,
					sachkonto,
					steuerklasse);

			// Dictionary.Add throws on a duplicate SurchargeId within the loaded rows.
			_surchargeTypeMappings.Add(surchargeId, surchargeTypeMapping);
		}

		/// <summary>
		/// A cached null is returned as found, so unmapped ids never reach the insert below.
		/// </summary>
		public SurchargeTypeMapping Get(short surchargeId)
		{
			if (_surchargeTypeMappings.TryGetValue(surchargeId, out var surchargeTypeMapping))
			{
				return surchargeTypeMapping;
			}

			// The new row carries only Mandant and SurchargeId, leaving the Sage surcharge type to
			// be assigned in the table.
			OpenConnection();
			try
			{
				using (var command = Connection.CreateCommand())
				{
					command.CommandText = $@"INSERT INTO [SC_Config_SurchargeTypeMapping] ([{StringConstants.Mandant}], [{StringConstants.SurchargeId}]) VALUES(@{StringConstants.Mandant}, @{StringConstants.SurchargeId})";

					command.AppendInt16Parameter(StringConstants.Mandant, MandantId);
					command.AppendInt32Parameter(StringConstants.SurchargeId, surchargeId);

					command.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}

			// Runs only after a successful insert; if ExecuteNonQuery throws, nothing is cached
			// and the next call inserts again.
			_surchargeTypeMappings.Add(surchargeId, null);
			return null;
		}
	}
}
