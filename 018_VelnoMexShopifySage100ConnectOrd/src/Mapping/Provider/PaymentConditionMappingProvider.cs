/*
 * Resolves a shop payment condition, optionally refined by a payment method, to a configured Sage
 * payment condition (Zahlungskond) using two in-memory caches that ProcessMapping fills one reader
 * row at a time. Rows flagged IstStandard go into the default cache, keyed without Zahlungskond,
 * and the other rows go into the custom cache, keyed with it. The public Get tries the refined key
 * first and then the plain one, and each lookup checks the custom cache before the default cache.
 * When the first key tried has no cached row at all, a placeholder row with no Zahlungskond is
 * inserted into the mapping table and cached, so later lookups of that key return null without
 * another insert.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
	public class PaymentConditionMappingProvider
		: MappingProviderBase
	{
		/// <summary>
		/// Upper bound for the combined "condition_method" string; longer combinations fall back to
		/// the plain condition.
		/// </summary>
		private const int MaxPaymentConditionLength = 50;

		/// <summary>
		/// Filled from rows with IstStandard set, including placeholders; keys leave ZahlungsKond
		/// null.
		/// </summary>
		private readonly Dictionary<MappingKey, PaymentConditionMapping> _defaultPaymentConditionMappings = new Dictionary<MappingKey, PaymentConditionMapping>();

		/// <summary>
		/// Filled from rows without IstStandard; keys include the lower-cased Zahlungskond, so the
		/// same condition can map differently per account payment condition.
		/// </summary>
		private readonly Dictionary<MappingKey, PaymentConditionMapping> _customPaymentConditionMappings = new Dictionary<MappingKey, PaymentConditionMapping>();

		/// <summary>
		/// Together with first-wins AddMapping, this ordering decides which of two rows with an
		/// equal key is kept.
		/// </summary>
		public override string LookupCommand => $"{base.LookupCommand} ORDER BY [PaymentCondition]";

		public override string TableName => "SC_Config_PaymentConditionMapping";

		/// <summary>
		/// Reads the current row and caches it; a missing ShopId or PaymentTermId stays null and
		/// makes the key less specific.
		/// </summary>
		public override void ProcessMapping(DbDataReader reader)
		{
			var mandant = reader.GetInt16(StringConstants.Mandant);
			var paymentCondition = reader.GetString("PaymentCondition");
			var istStandard = reader.GetBoolean("IstStandard");
			var shopId = reader.GetNullableInt16("ShopId");
			var paymentTermId = reader.GetNullableInt32("PaymentTermId");

			// The row is still cached with a null Zahlungskond, so Get treats the condition as
			// known but unmapped and does not insert it again.
			if (reader.IsDBNull("Zahlungskond"))
			{
				Logger.Error(GetType().Name, nameof(ProcessMapping), $"No payment condition assigned to PaymentCondition {paymentCondition} and PaymentTermId {paymentTermId?.ToString() ?? "NULL"}");
				AddMapping(new PaymentConditionMapping(mandant, shopId, paymentCondition, paymentTermId, null, istStandard));
				return;
			}

			var zahlungskond = reader.GetString("Zahlungskond");

			AddMapping(new PaymentConditionMapping(mandant, shopId, paymentCondition, paymentTermId, zahlungskond, istStandard));
		}

		/// <summary>
		/// Returns null unless the refined or the plain key yields a non-blank Zahlungskond; for
		/// example "Invoice" and "PayPal" are first tried as "Invoice_PayPal".
		/// </summary>
		public PaymentConditionMapping Get(short shopId, string paymentCondition, string paymentMethod, int? paymentTermId, string ktoZahlungsKondition)
		{
			var refinedPaymentCondition = BuildRefinedPaymentCondition(paymentCondition, paymentMethod);
			if (refinedPaymentCondition == null)
			{
				return Get(shopId, paymentCondition, paymentTermId, ktoZahlungsKondition);
			}

			var refinedMapping = LookupMapping(shopId, refinedPaymentCondition, paymentTermId, ktoZahlungsKondition);
			if (!string.IsNullOrWhiteSpace(refinedMapping?.Zahlungskond))
			{
				return refinedMapping;
			}

			// A placeholder is written only when the refined key is wholly unknown; a known row
			// with a blank Zahlungskond skips the insert and goes on to the plain key.
			if (refinedMapping == null)
			{
				InsertEmptyMapping(shopId, refinedPaymentCondition, paymentTermId);
			}

			// Unlike the private Get, this fallback inserts no placeholder for a missing plain
			// condition.
			var mapping = LookupMapping(shopId, paymentCondition, paymentTermId, ktoZahlungsKondition);
			if (!string.IsNullOrWhiteSpace(mapping?.Zahlungskond))
			{
				return mapping;
			}

			return null;
		}

		/// <summary>
		/// Distinguishes a known but unmapped condition (null, no write) from an unknown one
		/// (placeholder insert, then null).
		/// </summary>
		private PaymentConditionMapping Get(short shopId, string paymentCondition, int? paymentTermId, string ktoZahlungsKondition)
		{
			var mapping = LookupMapping(shopId, paymentCondition, paymentTermId, ktoZahlungsKondition);
			if (mapping != null)
			{
				if (string.IsNullOrWhiteSpace(mapping.Zahlungskond))
				{
					return null;
				}

				return mapping;
			}

			InsertEmptyMapping(shopId, paymentCondition, paymentTermId);

			return null;
		}

		/// <summary>
		/// Returns null when either part is blank or the joined text is too long; for example a
		/// 30-character condition plus "_" plus a 25-character method gives 56 characters, which
		/// exceeds 50.
		/// </summary>
		private string BuildRefinedPaymentCondition(string paymentCondition, string paymentMethod)
		{
			if (string.IsNullOrWhiteSpace(paymentCondition) || string.IsNullOrWhiteSpace(paymentMethod))
			{
				return null;
			}

			var refinedPaymentCondition = $"{paymentCondition}_{paymentMethod}";
			if (refinedPaymentCondition.Length <= MaxPaymentConditionLength)
			{
				return refinedPaymentCondition;
			}

			Logger.Warn(GetType().Name, nameof(BuildRefinedPaymentCondition), $"Payment condition '{refinedPaymentCondition}' exceeds {MaxPaymentConditionLength} characters; the gateway " + $"'{paymentCondition}' is mapped without its payment method.");

			return null;
		}

		/// <summary>
		/// A custom match wins; only when it yields null is the default cache consulted.
		/// </summary>
		private PaymentConditionMapping LookupMapping(short shopId, string paymentCondition, int? paymentTermId, string ktoZahlungsKondition)
			=> GetCustomMapping(shopId, paymentCondition, paymentTermId, ktoZahlungsKondition) ?? GetDefaultMapping(shopId, paymentCondition, paymentTermId);

		/// <summary>
		/// The database row is written before the cache entry; if ExecuteNonQuery throws, nothing
		/// is cached and a later call tries the insert again.
		/// </summary>
		private void InsertEmptyMapping(short shopId, string paymentCondition, int? paymentTermId)
		{
			OpenConnection();
			try
			{
				using (var command = Connection.CreateCommand())
				{
					command.CommandText = "INSERT INTO [SC_Config_PaymentConditionMapping] ([Mandant], [ShopId], [PaymentCondition], [PaymentTermId], [IstStandard]) VALUES(@Mandant, @ShopId, @PaymentCondition, @PaymentTermId, @IstStandard)";

					command.AppendInt16Parameter(StringConstants.Mandant, MandantId);
					command.AppendStringParameter("PaymentCondition", paymentCondition);
					// Without a PaymentTermId the placeholder is stored shop-independent, which
					// matches the null-shop fallback in FindMapping.
					command.AppendInt32Parameter("ShopId", paymentTermId.HasValue ? shopId : (short?)null);
					command.AppendInt32Parameter("PaymentTermId", paymentTermId);
					command.AppendBooleanParameter("IstStandard", true);

					command.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}

			// Cached as a default mapping so the next lookup of the same key finds it and returns
			// null.
			var paymentConditionMapping
				= new PaymentConditionMapping(
					MandantId.GetValueOrDefault(),
					paymentTermId.HasValue ? shopId : (short?)null,
					paymentCondition,
					paymentTermId,
					null,
					true);

			AddMapping(paymentConditionMapping);
		}

		/// <summary>
		/// The first mapping stored for a key wins; later rows with an equal key are silently
		/// ignored.
		/// </summary>
		private void AddMapping(PaymentConditionMapping paymentConditionMapping)
		{
			if (paymentConditionMapping.IstStandard)
			{
				var key = new MappingKey(paymentConditionMapping.ShopId, paymentConditionMapping.PaymentCondition, paymentConditionMapping.PaymentTermId);
				if (!_defaultPaymentConditionMappings.ContainsKey(key))
				{
					_defaultPaymentConditionMappings.Add(key, paymentConditionMapping);
				}
			}
			else
			{
				var key = new MappingKey(paymentConditionMapping.ShopId, paymentConditionMapping.PaymentCondition, paymentConditionMapping.PaymentTermId, paymentConditionMapping.Zahlungskond);
				if (!_customPaymentConditionMappings.ContainsKey(key))
				{
					_customPaymentConditionMappings.Add(key, paymentConditionMapping);
				}
			}
		}

		/// <summary>
		/// Tries the exact key, then, only when no PaymentTermId is given, the same key with ShopId
		/// null.
		/// </summary>
		private static PaymentConditionMapping FindMapping(IDictionary<MappingKey, PaymentConditionMapping> mappings, MappingKey key)
		{
			if (mappings.TryGetValue(key, out var mapping))
			{
				return mapping;
			}

			// Keys with a payment term are shop-specific and have no shop-independent fallback.
			if (key.PaymentTermId.HasValue)
			{
				return null;
			}

			var shopIndependentKey = new MappingKey(null, key.PaymentCondition, null, key.ZahlungsKond);
			if (mappings.TryGetValue(shopIndependentKey, out mapping))
			{
				return mapping;
			}

			return null;
		}

		/// <summary>
		/// A blank account payment condition can never match a custom row, so the lookup is
		/// skipped.
		/// </summary>
		private PaymentConditionMapping GetCustomMapping(short shopId, string paymentCondition, int? paymentTermId, string ktoZahlungsKondition)
		{
			if (string.IsNullOrWhiteSpace(ktoZahlungsKondition))
			{
				return null;
			}

			var key = new MappingKey(shopId, paymentCondition, paymentTermId, ktoZahlungsKondition);

			return FindMapping(_customPaymentConditionMappings, key);
		}

		private PaymentConditionMapping GetDefaultMapping(short shopId, string paymentCondition, int? paymentTermId)
		{
			var key = new MappingKey(shopId, paymentCondition, paymentTermId);

			return FindMapping(_defaultPaymentConditionMappings, key);
		}

		/// <summary>
		/// Dictionary key whose equality ignores case for both strings and compares ShopId and
		/// PaymentTermId exactly, nulls included.
		/// </summary>
		private struct MappingKey
			: IEquatable<MappingKey>
		{
			public MappingKey(short? shopId, string paymentCondition, int? paymentTermId, string zahlungsKond = null)
			{
				ShopId = shopId;
				PaymentCondition = paymentCondition;
				PaymentTermId = paymentTermId;
				// Lower-casing here is redundant with the case-insensitive Equals but keeps stored
				// values uniform.
				ZahlungsKond = zahlungsKond?.ToLower();
			}

			public short? ShopId { get; }

			public string PaymentCondition { get; }

			public int? PaymentTermId { get; }

			public string ZahlungsKond { get; }

			public bool Equals(MappingKey other)
				=> ShopId == other.ShopId
				   && string.Equals(PaymentCondition, other.PaymentCondition, StringComparison.InvariantCultureIgnoreCase)
				   && PaymentTermId == other.PaymentTermId
				   && string.Equals(ZahlungsKond, other.ZahlungsKond, StringComparison.InvariantCultureIgnoreCase);

			public override bool Equals(object obj)
				=> obj is MappingKey other && Equals(other);

			/// <summary>
			/// Hashes the strings with the same invariant ignore-case comparer that Equals uses, so
			/// keys that differ only in case hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = ShopId.GetHashCode();
					hashCode = (hashCode * 397) ^ (PaymentCondition != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(PaymentCondition) : 0);
					hashCode = (hashCode * 397) ^ PaymentTermId.GetHashCode();
					hashCode = (hashCode * 397) ^ (ZahlungsKond != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(ZahlungsKond) : 0);
					return hashCode;
				}
			}
		}
	}
}
