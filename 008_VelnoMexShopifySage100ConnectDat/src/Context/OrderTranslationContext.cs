/*
 * Reads a shop's translation rows for order status texts as flat (TextKey, Locale, Text) entries.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// <para>
/// Database context for order-status translation config rows (SC_Config_OrderTranslations).
/// Extends <see cref="DataProvider"/> only — stateless, so not <see cref="DataContext"/>
/// (no <c>IPrimaryKeyManager</c> requirement).
/// </para>
/// <para>
/// <see cref="OrderTranslationEntry"/> is the flat returned shape: (TextKey, Locale, Text).
/// </para>
/// </summary>
public sealed class OrderTranslationContext : DataProvider, IOrderTranslationContext
{
	public OrderTranslationContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, queryBuilderFactory)
	{
	}

	public async Task<IReadOnlyList<OrderTranslationEntry>> GetTranslationsAsync(short shopId)
	{
		// Keys and locales are trimmed both in the output and in the filter, so a row whose key or
		// locale is null or only spaces is dropped, while Text is returned untrimmed. NOLOCK lets
		// the read see uncommitted rows without waiting on locks.
		const string sql = """
			SELECT LTRIM(RTRIM([TextKey])) AS TextKey, LTRIM(RTRIM([Locale])) AS Locale, [Text] AS Text
			FROM [dbo].[SC_Config_OrderTranslations] (NOLOCK)
			WHERE [ShopId] = @shopId
			  AND [TextKey] IS NOT NULL AND LTRIM(RTRIM([TextKey])) <> ''
			  AND [Locale] IS NOT NULL AND LTRIM(RTRIM([Locale])) <> ''
			""";

		OrderTranslationEntry[]? results = await this.GetResultsAsync<OrderTranslationEntry>(sql, new { shopId });

		// A null result becomes an empty list.
		return results?.ToArray() ?? [];
	}
}
