/*
 * Caches, per surcharge id (ZuschlagID), the revenue code, sales ledger account and tax class of
 * the article behind each Sage surcharge type, read row by row from the Sage tables for the
 * current Mandant. Get only reads this cache and never writes to the database.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
	public class SurchargeTaxationMappingProvider
		: MappingProviderBase
	{
		private readonly Dictionary<int, SurchargeTaxationMapping> _surchargeTypeMappings = new Dictionary<int, SurchargeTaxationMapping>();

		/// <summary>
		/// Only surcharge types whose article exists for the same Mandant are returned, because of
		/// the inner join.
		/// </summary>
		public override string LookupCommand => @"
SELECT KHKZuschlagsarten.ZuschlagID
		, KHKZuschlagsarten.Zuschlagsart
		, KHKArtikel.Erloescode
		, KHKArtikel.SachkontoVK AS Sachkonto
		, KHKArtikel.Steuerklasse
        , KHKArtikel.Mandant
FROM KHKZuschlagsarten (NOLOCK)
INNER JOIN KHKArtikel (NOLOCK)
	ON KHKArtikel.Artikelnummer = KHKZuschlagsarten.Artikelnummer
	AND KHKArtikel.Mandant = KHKZuschlagsarten.Mandant
WHERE KHKZuschlagsarten.Mandant = @Mandant
ORDER BY ZuschlagID";

		public override string TableName => "SC_Config_SurchargeTypeMapping";

		public override void ProcessMapping(DbDataReader reader)
		{
            var mandant = reader.GetInt16(StringConstants.Mandant);
            var zuschlagID = reader.GetInt32("ZuschlagID");
			var sageZuschlagsart = reader.GetString("Zuschlagsart");
			var erloescode = reader.GetInt16("Erloescode");
			// A missing ledger account becomes an empty string, not null.
			var sachkonto = reader.IsDBNull("Sachkonto") ? string.Empty : reader.GetString("Sachkonto");
			var steuerklasse = reader.GetInt16("Steuerklasse");

			var surchargeTaxationMapping
				= new SurchargeTaxationMapping(
					mandant,
					zuschlagID,
					sageZuschlagsart,
					erloescode,
                    sachkonto,
					steuerklasse);

			// Dictionary.Add throws if the query returns the same ZuschlagID twice.
			_surchargeTypeMappings.Add(zuschlagID, surchargeTaxationMapping);
		}

		/// <summary>
		/// Returns null for an id that was never loaded.
		/// </summary>
		public SurchargeTaxationMapping Get(int zuschlagId)
		{
			if (_surchargeTypeMappings.TryGetValue(zuschlagId, out var surchargeTaxationMappings))
			{
				return surchargeTaxationMappings;
			}

			return null;
		}
	}
}
