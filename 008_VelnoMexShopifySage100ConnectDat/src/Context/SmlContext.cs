/*
 * Looks up ERP primary keys for the shop's characteristic data: characteristics by category,
 * values by characteristic, and product assignments by value or by product, each limited to one
 * shop. Every method passes GetErpPrimaryKeyAsync a builder callback and a definition name. The
 * callback receives def and selects that definition's office-line key columns, distinct, from one
 * view. The two assignment lookups share a view and a definition name and differ only in their
 * filter column.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class SmlContext : DataContext, ISmlContext
{
	/// <summary>
	/// These view names are shared by the methods below. The assignment view serves both assignment
	/// lookups.
	/// </summary>
	private const string CharacteristicView = "SC_vwData_SmlCharacteristic";
	private const string ValueView = "SC_vwData_SmlValue";
	private const string ProductAssignmentView = "SC_vwData_SmlProductAssignment";

	public SmlContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, primaryKeyManager, queryBuilderFactory)
	{
	}

	public async Task<ErpPrimaryKey[]> GetCharacteristicKeysForCategoryAsync(string categoryGid, short shopId)
	{
		// SelectDistinct returns each key combination once, even when the view repeats rows. Both
		// filter values are passed to WhereParameter separately from the SQL text.
		return await this.GetErpPrimaryKeyAsync(def =>
			this.QueryBuilderFactory.GetSqlBuilder()
				.SelectDistinct(def.PrimaryKeyColumnsOfficeLine.ToArray())
				.From(CharacteristicView, false)
				.WhereParameter("CategoryId", "=", "CategoryId", categoryGid)
				.WhereParameter("ShopId", "=", "ShopId", shopId),
			"SmlCharacteristic");
	}

	/// <summary>
	/// Filters values by the characteristic's reference id and the shop.
	/// </summary>
	public async Task<ErpPrimaryKey[]> GetValueKeysForCharacteristicAsync(string characteristicGid, short shopId)
	{
		return await this.GetErpPrimaryKeyAsync(def =>
			this.QueryBuilderFactory.GetSqlBuilder()
				.SelectDistinct(def.PrimaryKeyColumnsOfficeLine.ToArray())
				.From(ValueView, false)
				.WhereParameter("CharacteristicRefId", "=", "CharacteristicRefId", characteristicGid)
				.WhereParameter("ShopId", "=", "ShopId", shopId),
			"SmlValue");
	}

	/// <summary>
	/// Same view and definition as GetAssignmentKeysForProductAsync, but filtered by the value id.
	/// </summary>
	public async Task<ErpPrimaryKey[]> GetAssignmentKeysForValueAsync(string valueGid, short shopId)
	{
		return await this.GetErpPrimaryKeyAsync(def =>
			this.QueryBuilderFactory.GetSqlBuilder()
				.SelectDistinct(def.PrimaryKeyColumnsOfficeLine.ToArray())
				.From(ProductAssignmentView, false)
				.WhereParameter("ValueId", "=", "ValueId", valueGid)
				.WhereParameter("ShopId", "=", "ShopId", shopId),
			"SmlProductAssignment");
	}

	/// <summary>
	/// Same view and definition as GetAssignmentKeysForValueAsync, but filtered by the product id.
	/// </summary>
	public async Task<ErpPrimaryKey[]> GetAssignmentKeysForProductAsync(string productGid, short shopId)
	{
		return await this.GetErpPrimaryKeyAsync(def =>
			this.QueryBuilderFactory.GetSqlBuilder()
				.SelectDistinct(def.PrimaryKeyColumnsOfficeLine.ToArray())
				.From(ProductAssignmentView, false)
				.WhereParameter("ProductId", "=", "ProductId", productGid)
				.WhereParameter("ShopId", "=", "ShopId", shopId),
			"SmlProductAssignment");
	}
}
