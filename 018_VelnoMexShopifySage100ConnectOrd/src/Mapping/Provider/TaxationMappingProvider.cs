/*
 * Resolves a tax rate and country code to a Sage tax class (Steuerklasse) from a cache that
 * ProcessMapping fills row by row. Rows without a tax class are cached as null. An unknown rate
 * and country pair is inserted into the mapping table without a tax class and then cached as null,
 * so it is written once and afterwards returns null from the cache.
 */
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;
using logicbase.Common.Log;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
	public class TaxationMappingProvider
		: MappingProviderBase
	{
		private readonly Dictionary<TaxationMappingKey, TaxationMapping> _taxClassMappings = new Dictionary<TaxationMappingKey, TaxationMapping>();

		/// <summary>
		/// Loads the highest rates first, with country as the second sort key.
		/// </summary>
		public override string LookupCommand => $"{base.LookupCommand} ORDER BY [TaxRate] DESC, [CountryCode]";

		public override string TableName => "SC_Config_TaxationMapping";

		public override void ProcessMapping(DbDataReader reader)
		{
			var mandant = reader.GetInt16(StringConstants.Mandant);
			var taxRate = reader.GetDecimal(StringConstants.TaxRate);
			var countryCode = reader.GetString(StringConstants.CountryCode);
			var key = new TaxationMappingKey(taxRate, countryCode);

			// Cached as null so that Get reports the pair as unmapped instead of inserting it
			// again.
			if (reader.IsDBNull("Steuerklasse"))
			{
				Logger.Error(GetType().Name, nameof(ProcessMapping), $"No tax class assigned to {taxRate} - {countryCode}");
				// Dictionary.Add throws when two rows share the same rate and country.
				_taxClassMappings.Add(key, null);
			}
			else
			{
				var steuerklasse = reader.GetInt16("Steuerklasse");

				var taxClassMapping = new TaxationMapping(taxRate, countryCode, mandant, steuerklasse);

				_taxClassMappings.Add(key, taxClassMapping);
			}
		}

		/// <summary>
		/// Three outcomes: a cached mapping, a cached null for a known but unassigned pair, or a
		/// new insert followed by null.
		/// </summary>
		public TaxationMapping Get(decimal taxRate, string countryCode)
		{
			Logger.Warn(GetType().Name, nameof(Get), $"Trying to get TaxationMapping for [{countryCode} {taxRate}]");

			var key = new TaxationMappingKey(taxRate, countryCode);
			if (_taxClassMappings.TryGetValue(key, out var taxationMapping))
			{
				if (taxationMapping == null)
				{
					Logger.Warn(GetType().Name, nameof(Get), $"[{countryCode} {taxRate}] --> Unable to find TaxMapping!");

					return null;
				}

				Logger.Warn(GetType().Name, nameof(Get), $"[{countryCode} {taxRate}] --> Steuerklasse '{taxationMapping.Steuerklasse}'");

				return taxationMapping;
			}

			Logger.Warn(GetType().Name, nameof(Get), $"[{countryCode} {taxRate}] -->No TaxationMapping found!");

			// Inserts only rate, country and Mandant; the tax class column is left for later
			// assignment.
			OpenConnection();
			try
			{
				using (var command = Connection.CreateCommand())
				{
					command.CommandText = $"INSERT INTO [SC_Config_TaxationMapping] ([{StringConstants.TaxRate}], [{StringConstants.CountryCode}], [{StringConstants.Mandant}]) VALUES(@{StringConstants.TaxRate}, @{StringConstants.CountryCode}, @{StringConstants.Mandant})";

					command.AppendStringParameter(StringConstants.CountryCode, countryCode);
					command.AppendDecimalParameter(StringConstants.TaxRate, taxRate);
					command.AppendInt16Parameter(StringConstants.Mandant, MandantId);

					command.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}

			// Reached only after a successful insert, so a failed insert is retried on the next
			// call.
			_taxClassMappings.Add(key, null);

			return null;
		}

        /// <summary>
        /// Value equality: decimal compares numerically, so 19 and 19.00 match, while the country
        /// code compares ordinally and case-sensitively, so "DE" and "de" are different keys.
        /// </summary>
        private record struct TaxationMappingKey(decimal TaxRate, string CountryCode);
	}
}
