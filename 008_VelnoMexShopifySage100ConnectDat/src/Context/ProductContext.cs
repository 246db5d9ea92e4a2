/*
 * Reads article data through the inherited query builder and result helpers. Each method copies
 * only the key fields it needs, builds a parameterised select against a table or view, and maps
 * the rows into small private records. Variant SKUs become a case-insensitive dictionary, and
 * bundle heads become new ERP keys. A null result set yields an empty collection, never null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context {
	public class ProductContext : DataContext, IProductContext {
		private const string ProductVariantView = "SC_vwData_ProductVariant";
		private const string BundleView = "SC_vwData_Bundle";

		public ProductContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory) { }


		/// <summary>
		/// Only Artikelnummer and Mandant are copied into the key passed to WhereParameter, so any
		/// other fields of the incoming key play no part in the filter; the first Variante value
		/// found is returned.
		/// </summary>
		public async Task<string> GetVariationNameAsync(ErpPrimaryKey primaryKey) {
			var key = new ErpPrimaryKey {
				["Artikelnummer"] = primaryKey["Artikelnummer"],
				["Mandant"] = primaryKey["Mandant"],
			};

			var builder = QueryBuilderFactory.GetSqlBuilder();

			builder
				.Select("Variante")
				.From("KHKArtikel", true)
				.WhereParameter(key);

			return await GetFirstResultAsync<string>(builder);
		}

		/// <summary>
		/// Per-variant data for the given parent article: which Sage variant the
		/// website SKU represents within the given shop.
		/// </summary>
		public async Task<IReadOnlyDictionary<string, int>> GetVariationIdsBySkuAsync(ErpPrimaryKey primaryKey, short shopId) {
			var key = new ErpPrimaryKey {
				["Artikelnummer"] = primaryKey["Artikelnummer"],
				["Mandant"] = primaryKey["Mandant"],
			};

			var builder = QueryBuilderFactory.GetSqlBuilder();

			builder
				.Select("Sku", "AuspraegungId")
				.From(ProductVariantView, true)
				.WhereParameter(key)
				.WhereParameter("ShopId", "=", "ShopId", shopId)
				// The header row carries the base variation (0) and must not be
				// duplicated as a variant relation.
				.WhereParameter("AuspraegungId", "<>", "BaseVariation", 0);

			var rows = await GetResultsAsync<VariantSkuMapping>(builder);

			// Keys ignore case, so SKUs that differ only in case fall into one entry, and the
			// indexer overwrites it. With rows ("ABC-1", 3) then ("abc-1", 5), the result holds
			// one entry with value 5.
			var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			if (rows == null) {
				return result;
			}

			foreach (var row in rows) {
				// Without a website SKU the article has no counterpart in the
				// website product tree and is deliberately excluded.
				if (string.IsNullOrWhiteSpace(row.Sku)) {
					continue;
				}

				result[row.Sku] = row.AuspraegungId;
			}

			return result;
		}

		private sealed record VariantSkuMapping(string Sku, int AuspraegungId);

		/// <summary>
		/// The head keys of all website bundles of the given shop which currently
		/// contain a given article element.
		/// </summary>
		public async Task<ErpPrimaryKey[]> GetBundleHeadKeysForComponentAsync(ErpPrimaryKey componentKey, short shopId) {
			// Only the component's Artikelnummer and Mandant are read, so any variant id in the
			// key does not narrow the lookup.
			var elementId = componentKey["Artikelnummer"];
			var mandant = componentKey["Mandant"];

			var builder = QueryBuilderFactory.GetSqlBuilder();

			builder
				.Select("Artikelnummer")
				.From(BundleView, true)
				.WhereParameter("ElementArtikelnummer", "=", "ElementArtikelnummer", elementId)
				.WhereParameter("Mandant", "=", "Mandant", mandant)
				.WhereParameter("ShopId", "=", "ShopId", shopId);

			var rows = await GetResultsAsync<BundleHeadRow>(builder);

			if (rows == null) {
				return Array.Empty<ErpPrimaryKey>();
			}

			// Blank head numbers are dropped and the rest are deduplicated ignoring case, so a
			// bundle listing the element twice yields one key. Each key is built with
			// AuspraegungId 0 and the component's Mandant.
			return rows
				.Where(x => !string.IsNullOrWhiteSpace(x.Artikelnummer))
				.Select(x => x.Artikelnummer)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.Select(head => new ErpPrimaryKey {
					["Artikelnummer"] = head,
					["AuspraegungId"] = 0,
					["Mandant"] = mandant
				})
				.ToArray();
		}

		private sealed record BundleHeadRow(string Artikelnummer);
	}
}
