/*
 * Reads and writes the tables that bundle ERP articles into one shop product per Mandant and shop.
 * A group has an optional lead article, members stored on seat 0, up to three named axes and
 * per-member axis values. The read queries are built from shared SQL fragments that expect fixed
 * aliases: g for the group, m for the member, and A and B for the article and its online
 * description. Rows are mapped through private projection records. Every write on an existing
 * group first reloads it through GetGroupAsync, and member or lead changes must pass
 * CheckArticleAsync. Rule violations come back as ProductGroupWriteResult rejections carrying a
 * German message, not as exceptions.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Data access for the product group maintenance - which Sage 100 articles form one product in a
/// Shopify shop, and into which variant seat each one belongs.
///
/// What a group is made of matters beyond this screen: the next export reads these tables, so the
/// checks below refuse members and values that would keep a group from transferring.
///
/// Every group and every member is scoped by the target shop's identity.
/// </summary>
public sealed class ProductGroupMaintenanceContext : DataProvider, IProductGroupMaintenanceContext
{
    /// <summary>
    /// Caps the page size of member and candidate listings. Requests are clamped into 1..200, so
    /// 500 becomes 200 and 0 becomes 1.
    /// </summary>
    private const int MaxPageSize = 200;

    /// <summary>
    /// Shopify's limit of option axes per product.
    /// </summary>
    private const int MaxOptionPosition = 3;

    /// <summary>
    /// Table names are spliced into SQL text by interpolation rather than passed as parameters, so
    /// they must stay literal bracketed identifiers.
    /// </summary>
    private const string ArticleTable = "[dbo].[KHKArtikel]";
    private const string VariationTable = "[dbo].[KHKArtikelVarianten]";

    /// <summary>
    /// Options and option values are keyed by GroupUId. The delete paths remove values before their
    /// option rows, and options before the group row.
    /// </summary>
    private const string GroupTable = "[dbo].[SC_Config_ProductGroup]";
    private const string MemberTable = "[dbo].[SC_Config_ProductGroupMember]";
    private const string OptionTable = "[dbo].[SC_Config_ProductGroupOption]";
    private const string OptionValueTable = "[dbo].[SC_Config_ProductGroupOptionValue]";

    /// <summary>
    /// True only when the group has a lead article and the release view lists that article for the
    /// group's own Mandant and shop. It expects the group aliased g and is used inside a CASE.
    /// </summary>
    private const string IsManagedInErpExpression = "g.[Artikelnummer] IS NOT NULL AND EXISTS (SELECT 1 FROM [dbo].[SC_vwArticleRelease] articleRelease WITH(NOLOCK) WHERE articleRelease.[Mandant] = g.[Mandant] AND articleRelease.[ShopId] = g.[ShopId] AND articleRelease.[Artikelnummer] = g.[Artikelnummer])";

    /// <summary>
    /// Counts the group's members whose article already has a row in the product key table for the
    /// same Mandant and shop. It needs the group aliased g.
    /// </summary>
    private const string OwnProductMemberCountExpression = """
        (SELECT COUNT(*) FROM [dbo].[SC_Config_ProductGroupMember] m (NOLOCK)
         WHERE m.[GroupUId] = g.[GroupUId]
           AND EXISTS (SELECT 1 FROM [dbo].[SC_PrimaryKeys_Product] pp (NOLOCK)
                       WHERE pp.[Artikelnummer] = m.[Artikelnummer]
                         AND pp.[Mandant] = m.[Mandant]
                         AND pp.[ShopId] = m.[ShopId]))
        """;

    /// <summary>
    /// Yields bit 1 when any key row exists for the group itself. The GroupUId alone identifies it,
    /// so Mandant and shop are not compared.
    /// </summary>
    private const string IsInShopExpression = """
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_PrimaryKeys_ProductGroup] pk (NOLOCK)
                               WHERE pk.[GroupUId] = g.[GroupUId])
                  THEN 1 ELSE 0 END AS bit)
        """;

    /// <summary>
    /// Gives the ShopifyId from the product key table for each member row aliased m. MAX collapses
    /// several key rows into one value and yields NULL when none exists.
    /// </summary>
    private const string OwnProductIdExpression = """
        (SELECT MAX(pp.[ShopifyId]) FROM [dbo].[SC_PrimaryKeys_Product] pp (NOLOCK)
         WHERE pp.[Artikelnummer] = m.[Artikelnummer]
           AND pp.[Mandant] = m.[Mandant]
           AND pp.[ShopId] = m.[ShopId])
        """;

    private const string DescriptionJoin = """
        LEFT JOIN [dbo].[LBSysArtikelOnlinebezeichnung] B (NOLOCK)
            ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]
               AND B.[Sprache] = @language AND B.[AuspraegungID] = 0
        """;

    /// <summary>
    /// Language code of the online descriptions that are read.
    /// </summary>
    private const string OnlineDescriptionLanguage = "D";

    /// <summary>Upper bound of lead article candidates returned per search.</summary>
    private const int LeadCandidateLimit = 20;

    /// <summary>
    /// Members are stored on the article's own master row, seat 0.
    /// </summary>
    private const int MemberVariationId = 0;

    public ProductGroupMaintenanceContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, queryBuilderFactory)
    {
    }

    /// <summary>
    /// Lists every configured shop across all Mandants, sorted by Mandant then ShopId. A null
    /// result from the base query is treated as no shops.
    /// </summary>
    public async Task<IReadOnlyList<ProductGroupShopOption>> GetShopsAsync(CancellationToken cancellationToken)
    {
        const string sql = """
            SELECT [ShopId] AS ShopId, [Mandant] AS Mandant, [ApiUrl] AS ApiUrl, [Label] AS Label
            FROM [dbo].[SC_Config_Shops] (NOLOCK)
            ORDER BY [Mandant], [ShopId]
            """;

        var rows = await GetResultsAsync<ShopProjection>(sql, null) ?? Array.Empty<ShopProjection>();
        // ShopId is narrowed to Int16 to match the shop identity the group methods take, and the
        // visible label comes from DescribeShop.
        return rows
            .Select(row => new ProductGroupShopOption(
                ShopId: (Int16)row.ShopId,
                Mandant: row.Mandant,
                Label: DescribeShop(row),
                ApiUrl: row.ApiUrl!))
            .ToArray();
    }

    /// <summary>
    /// Lists one Mandant/shop's groups with their member count and ERP flag. Groups with a lead
    /// article come first in article order, and leadless ones follow, ordered by their shop product
    /// id.
    /// </summary>
    public async Task<IReadOnlyList<ProductGroupListItem>> GetGroupsAsync(int mandant, Int16 shopId, CancellationToken cancellationToken)
    {
        // The IsManagedInErp column spells out the same test as IsManagedInErpExpression in full,
        // so a change to one needs the same change in the other.
        const string sql = """
            SELECT g.[GroupUId] AS GroupUId,
                   g.[Artikelnummer] AS Artikelnummer,
                   g.[ShopifyProductId] AS ShopifyProductId,
                   ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,
                   (SELECT COUNT(*) FROM [dbo].[SC_Config_ProductGroupMember] m (NOLOCK)
                    WHERE m.[GroupUId] = g.[GroupUId]) AS MemberCount,
                   CAST(CASE WHEN g.[Artikelnummer] IS NOT NULL AND EXISTS (SELECT 1 FROM [dbo].[SC_vwArticleRelease] articleRelease WITH(NOLOCK) WHERE articleRelease.[Mandant] = g.[Mandant] AND articleRelease.[ShopId] = g.[ShopId] AND articleRelease.[Artikelnummer] = g.[Artikelnummer]) THEN 1 ELSE 0 END AS bit) AS IsManagedInErp
            FROM [dbo].[SC_Config_ProductGroup] g (NOLOCK)
            LEFT JOIN [dbo].[KHKArtikel] A (NOLOCK)
                ON A.[Mandant] = g.[Mandant] AND A.[Artikelnummer] = g.[Artikelnummer]
            LEFT JOIN [dbo].[LBSysArtikelOnlinebezeichnung] B (NOLOCK)
                ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]
                   AND B.[Sprache] = @language AND B.[AuspraegungID] = 0
            WHERE g.[Mandant] = @mandant AND g.[ShopId] = @shopId
            ORDER BY CASE WHEN g.[Artikelnummer] IS NULL THEN 1 ELSE 0 END,
                     g.[Artikelnummer],
                     g.[ShopifyProductId]
            """;

        var rows = await GetResultsAsync<GroupListProjection>(
            sql,
            new { language = OnlineDescriptionLanguage, mandant, shopId }) ?? Array.Empty<GroupListProjection>();

        // The visible text is built by DescribeGroup from the lead number, its description and the
        // shop product id.
        return rows
            .Select(row => new ProductGroupListItem(
                GroupUId: row.GroupUId,
                Label: DescribeGroup(row),
                MemberCount: row.MemberCount,
                IsManagedInErp: row.IsManagedInErp))
            .ToArray();
    }

    /// <summary>
    /// Loads one group with everything the write methods check: Mandant and shop, current axis
    /// names, member count, and the completeness and shop-presence counters. It returns null for an
    /// unknown GUID, which every caller turns into a rejection or an empty result.
    /// </summary>
    public async Task<ProductGroupDetail?> GetGroupAsync(Guid groupUId, CancellationToken cancellationToken)
    {
        // A $$ raw string is used so the {{ }} holes splice in the shared fragments. Those
        // fragments rely on the aliases g, A and B declared in this query.
        string sql = $$"""
            SELECT g.[GroupUId] AS GroupUId,
                   g.[ShopId] AS ShopId,
                   g.[Mandant] AS Mandant,
                   g.[ShopifyProductId] AS ShopifyProductId,
                   g.[Artikelnummer] AS Artikelnummer,
                   ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS LeadDescription,
                   CAST(CASE WHEN {{IsManagedInErpExpression}} THEN 1 ELSE 0 END AS bit) AS IsManagedInErp,
                   (SELECT COUNT(*) FROM {{MemberTable}} m (NOLOCK)
                    WHERE m.[GroupUId] = g.[GroupUId]) AS MemberCount,
                   (SELECT o.[OptionName] FROM {{OptionTable}} o (NOLOCK)
                    WHERE o.[GroupUId] = g.[GroupUId] AND o.[OptionPosition] = 1) AS OptionName1,
                   (SELECT o.[OptionName] FROM {{OptionTable}} o (NOLOCK)
                    WHERE o.[GroupUId] = g.[GroupUId] AND o.[OptionPosition] = 2) AS OptionName2,
                   (SELECT o.[OptionName] FROM {{OptionTable}} o (NOLOCK)
                    WHERE o.[GroupUId] = g.[GroupUId] AND o.[OptionPosition] = 3) AS OptionName3,
                   {{IncompleteMemberCountExpression}} AS IncompleteMemberCount,
                   {{OwnProductMemberCountExpression}} AS OwnProductMemberCount,
                   {{IsInShopExpression}} AS IsInShop
            FROM {{GroupTable}} g (NOLOCK)
            LEFT JOIN {{ArticleTable}} A (NOLOCK)
                ON A.[Mandant] = g.[Mandant] AND A.[Artikelnummer] = g.[Artikelnummer]
            {{DescriptionJoin}}
            WHERE g.[GroupUId] = @groupUId
            """;

        var row = await GetFirstResultAsync<GroupDetailProjection>(
            sql,
            new { language = OnlineDescriptionLanguage, groupUId });
        if (row is null)
        {
            return null;
        }

        // OptionNames always has exactly three slots, with index 0 holding axis 1 and an
        // undeclared axis stored as an empty string. SetOptionNameAsync and SetOptionValueAsync
        // index into it by position - 1.
        return new ProductGroupDetail(
            GroupUId: row.GroupUId,
            ShopId: row.ShopId,
            Mandant: row.Mandant,
            ShopifyProductId: row.ShopifyProductId,
            Artikelnummer: row.Artikelnummer,
            LeadDescription: row.LeadDescription,
            IsManagedInErp: row.IsManagedInErp,
            MemberCount: row.MemberCount,
            OptionNames: new[] { row.OptionName1 ?? string.Empty, row.OptionName2 ?? string.Empty, row.OptionName3 ?? string.Empty },
            IncompleteMemberCount: row.IncompleteMemberCount,
            OwnProductMemberCount: row.OwnProductMemberCount,
            IsInShop: row.IsInShop);
    }

    /// <summary>
    /// Returns null instead of inserting when the Mandant/shop pair has no row in the shop
    /// configuration. The new group gets a client-generated GUID and starts without a lead article,
    /// axes or members.
    /// </summary>
    public async Task<Guid?> CreateGroupAsync(int mandant, Int16 shopId, CancellationToken cancellationToken)
    {
        const string existsSql = """
            SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_Config_Shops] (NOLOCK)
                              WHERE [ShopId] = @shopId AND [Mandant] = @mandant)
            THEN 1 ELSE 0 END AS bit)
            """;
        var shopExists = await GetFirstResultAsync<bool>(existsSql, new { mandant, shopId });
        if (!shopExists)
        {
            return null;
        }

        var groupUId = Guid.NewGuid();
        var insert = QueryBuilderFactory.GetSqlBuilder();
        insert.Parameters.Add("GroupUId", groupUId);
        insert.Parameters.Add("Mandant", mandant);
        insert.Parameters.Add("ShopId", shopId);
        insert.AppendLine("INSERT INTO [dbo].[SC_Config_ProductGroup] ([GroupUId],[Mandant],[ShopId]) VALUES (@GroupUId,@Mandant,@ShopId)");
        await ExecuteAsync(insert);
        return groupUId;
    }

    /// <summary>
    /// Refuses while members remain, so the user removes them first and sees which variants will
    /// disappear. Once none are left, one batch removes the option values, then the axis names,
    /// then the group row.
    /// </summary>
    public async Task<ProductGroupWriteResult> DeleteGroupAsync(Guid groupUId, CancellationToken cancellationToken)
    {
        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe wurde nicht gefunden.");
        }

        if (group.MemberCount > 0)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe hat noch Mitglieder. Entfernen Sie diese zuerst - dann ist zu sehen, welche Varianten beim nächsten Übertragen aus dem Shop verschwinden.");
        }

        var statement = QueryBuilderFactory.GetSqlBuilder();
        statement.Parameters.Add("GroupUId", groupUId);
        // Child rows are deleted first in the same batch, so no option or value row is left
        // pointing at a deleted group.
        statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOptionValue] WHERE [GroupUId] = @GroupUId;");
        statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOption] WHERE [GroupUId] = @GroupUId;");
        statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroup] WHERE [GroupUId] = @GroupUId;");

        var affected = await ExecuteAsync(statement);
        return ProductGroupWriteResult.Success(affected);
    }

    /// <summary>
    /// Blank or null input clears the lead, stored as NULL, without any article check. Any other
    /// input is trimmed and must pass CheckArticleAsync in lead mode. Setting the current lead
    /// again passes, because IsLeadOfThisGroup exempts it from the other-group rule.
    /// </summary>
    public async Task<ProductGroupWriteResult> SetLeadArticleAsync(Guid groupUId, string? articleNumber, CancellationToken cancellationToken)
    {
        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe wurde nicht gefunden.");
        }

        var trimmed = articleNumber?.Trim();
        if (!string.IsNullOrWhiteSpace(trimmed))
        {
            var problem = await CheckArticleAsync(group.Mandant, group.ShopId, groupUId, trimmed, isLeadArticle: true);
            if (problem is not null)
            {
                return ProductGroupWriteResult.Rejected(problem);
            }
        }

        var statement = QueryBuilderFactory.GetSqlBuilder();
        statement.Parameters.Add("GroupUId", groupUId);
        // Uses the same normalisation as the check above: whitespace-only input becomes NULL, and
        // anything else is stored trimmed.
        statement.Parameters.Add("Artikelnummer", string.IsNullOrWhiteSpace(trimmed) ? null : trimmed);
        statement.AppendLine("UPDATE [dbo].[SC_Config_ProductGroup] SET [Artikelnummer] = @Artikelnummer, [ModifiedAt] = getdate() WHERE [GroupUId] = @GroupUId");

        var affected = await ExecuteAsync(statement);
        return ProductGroupWriteResult.Success(affected);
    }

    /// <summary>
    /// Names, renames or clears axis 1, 2 or 3. A blank name clears the axis together with every
    /// member value on it. A new name must differ, ignoring case, from the names at the other two
    /// positions.
    /// </summary>
    public async Task<ProductGroupWriteResult> SetOptionNameAsync(Guid groupUId, int position, string? optionName, CancellationToken cancellationToken)
    {
        // This check runs before the group lookup, so an out-of-range position costs no database
        // round trip. Position 0 or 4 is rejected.
        if (position is < 1 or > MaxOptionPosition)
        {
            return ProductGroupWriteResult.Rejected($"Shopify führt höchstens {MaxOptionPosition} Optionsachsen je Produkt.");
        }

        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe wurde nicht gefunden.");
        }

        var trimmed = optionName?.Trim();
        var statement = QueryBuilderFactory.GetSqlBuilder();
        statement.Parameters.Add("GroupUId", groupUId);
        statement.Parameters.Add("Position", position);

        if (string.IsNullOrWhiteSpace(trimmed))
        {
            // Values are deleted first, so no member keeps a value on an axis that no longer has a
            // name.
            statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOptionValue] WHERE [GroupUId] = @GroupUId AND [OptionPosition] = @Position;");
            statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOption] WHERE [GroupUId] = @GroupUId AND [OptionPosition] = @Position;");
            return ProductGroupWriteResult.Success(await ExecuteAsync(statement));
        }

        // Skips the slot being edited (index + 1 == position), so changing only the case of an
        // axis' own name is allowed. For example, renaming axis 2 from 'size' to 'Size' passes,
        // after which naming axis 3 'SIZE' is rejected.
        if (group.OptionNames
            .Where((_, index) => index + 1 != position)
            .Any(name => string.Equals(name, trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            return ProductGroupWriteResult.Rejected($"Die Achse „{trimmed}“ gibt es in dieser Gruppe schon. Zwei Achsen mit demselben Namen kann Shopify nicht darstellen.");
        }

        statement.Parameters.Add("OptionName", trimmed);
        // This is an upsert in one batch. @@ROWCOUNT reads the UPDATE just before it, so the
        // INSERT runs only when the position had no row yet.
        statement.AppendLine("UPDATE [dbo].[SC_Config_ProductGroupOption] SET [OptionName] = @OptionName WHERE [GroupUId] = @GroupUId AND [OptionPosition] = @Position;");
        statement.AppendLine("IF @@ROWCOUNT = 0");
        statement.AppendLine("INSERT INTO [dbo].[SC_Config_ProductGroupOption] ([GroupUId],[OptionPosition],[OptionName]) VALUES (@GroupUId,@Position,@OptionName);");

        var affected = await ExecuteAsync(statement);
        return ProductGroupWriteResult.Success(affected);
    }

    /// <summary>
    /// Sets one member's value on one axis, addressed by article, seat and position. The axis must
    /// already be named, and a blank value deletes the stored value. A non-blank value must not
    /// already be held by another member on the same axis.
    /// </summary>
    public async Task<ProductGroupWriteResult> SetOptionValueAsync(Guid groupUId, string articleNumber, int variationId, int position, string? optionValue, CancellationToken cancellationToken)
    {
        if (position is < 1 or > MaxOptionPosition)
        {
            return ProductGroupWriteResult.Rejected($"Shopify führt höchstens {MaxOptionPosition} Optionsachsen je Produkt.");
        }

        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe wurde nicht gefunden.");
        }

        // Position was range-checked above, so position - 1 is 0..2 and always falls within the
        // three OptionNames slots.
        if (string.IsNullOrWhiteSpace(group.OptionNames[position - 1]))
        {
            return ProductGroupWriteResult.Rejected($"Für die Achse {position} ist noch kein Name vergeben. Bitte zuerst oben die Achse benennen.");
        }

        var trimmed = optionValue?.Trim();
        var statement = QueryBuilderFactory.GetSqlBuilder();
        statement.Parameters.Add("GroupUId", groupUId);
        // The article number is trimmed here and again in IsOptionValueTakenAsync, so the conflict
        // lookup and the write use the same key.
        statement.Parameters.Add("Artikelnummer", articleNumber.Trim());
        statement.Parameters.Add("AuspraegungId", variationId);
        statement.Parameters.Add("Position", position);

        if (string.IsNullOrWhiteSpace(trimmed))
        {
            statement.AppendLine("DELETE FROM [dbo].[SC_Config_ProductGroupOptionValue] WHERE [GroupUId] = @GroupUId AND [Artikelnummer] = @Artikelnummer AND [AuspraegungId] = @AuspraegungId AND [OptionPosition] = @Position");
            return ProductGroupWriteResult.Success(await ExecuteAsync(statement));
        }

        // Runs only for non-blank values. The member's own stored row is excluded, so saving the
        // same value again is not a conflict.
        if (await IsOptionValueTakenAsync(groupUId, articleNumber, variationId, position, trimmed))
        {
            return ProductGroupWriteResult.Rejected($"Den Wert „{trimmed}“ trägt auf dieser Achse bereits ein anderes Mitglied. Zwei Varianten mit derselben Optionskombination kann Shopify nicht unterscheiden.");
        }

        statement.Parameters.Add("OptionValue", trimmed);
        // Uses the same update-then-insert upsert as for axis names, keyed by group, article, seat
        // and position.
        statement.AppendLine("UPDATE [dbo].[SC_Config_ProductGroupOptionValue] SET [OptionValue] = @OptionValue WHERE [GroupUId] = @GroupUId AND [Artikelnummer] = @Artikelnummer AND [AuspraegungId] = @AuspraegungId AND [OptionPosition] = @Position;");
        statement.AppendLine("IF @@ROWCOUNT = 0");
        statement.AppendLine("INSERT INTO [dbo].[SC_Config_ProductGroupOptionValue] ([GroupUId],[Artikelnummer],[AuspraegungId],[OptionPosition],[OptionValue]) VALUES (@GroupUId,@Artikelnummer,@AuspraegungId,@Position,@OptionValue);");

        var affected = await ExecuteAsync(statement);
        return ProductGroupWriteResult.Success(affected);
    }

    /// <summary>
    /// Returns one page of a group's members with their three axis values and own product id, plus
    /// the total number of matches for paging.
    /// </summary>
    public async Task<ProductGroupMemberPage> GetMembersAsync(Guid groupUId, string? search, int page, int pageSize, CancellationToken cancellationToken)
    {
        // The search matches the member's article number or the base description A.[Bezeichnung1],
        // not the online description, and @hasSearch = 0 switches the filter off. COUNT(*) OVER()
        // is computed before OFFSET/FETCH, so every returned row carries the full match count.
        string sql = $$"""
            SELECT m.[Artikelnummer] AS Artikelnummer,
                   m.[AuspraegungId] AS AuspraegungId,
                   ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,
                   {{OptionValueExpression(1)}} AS OptionValue1,
                   {{OptionValueExpression(2)}} AS OptionValue2,
                   {{OptionValueExpression(3)}} AS OptionValue3,
                   {{OwnProductIdExpression}} AS OwnProductId,
                   COUNT(*) OVER() AS Total
            FROM {{MemberTable}} m (NOLOCK)
            LEFT JOIN {{ArticleTable}} A (NOLOCK)
                ON A.[Mandant] = m.[Mandant] AND A.[Artikelnummer] = m.[Artikelnummer]
            {{DescriptionJoin}}
            WHERE m.[GroupUId] = @groupUId
              AND (@hasSearch = 0
                   OR m.[Artikelnummer] LIKE @like
                   OR A.[Bezeichnung1] LIKE @like)
            ORDER BY m.[SortOrder], m.[Artikelnummer]
            OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY
            """;

        // Example: page 3 with pageSize 50 gives take 50 and skip 100, so rows 101 to 150 are
        // returned. A page of 0 or below is read as page 1.
        var take = Math.Clamp(pageSize, 1, MaxPageSize);
        var skip = (Math.Max(page, 1) - 1) * take;

        var hasSearch = !string.IsNullOrWhiteSpace(search);
        // The search term is trimmed and wrapped in % for a contains match. Without a search, the
        // empty like value does not matter, because @hasSearch = 0 already satisfies the
        // condition.
        var rows = await GetResultsAsync<MemberProjection>(
            sql,
            new
            {
                language = OnlineDescriptionLanguage,
                groupUId,
                hasSearch = hasSearch ? 1 : 0,
                like = hasSearch ? $"%{search!.Trim()}%" : string.Empty,
                offset = skip,
                pageSize = take,
            }) ?? Array.Empty<MemberProjection>();

        // Axis values are padded to three strings, empty where the member has no value row,
        // matching the layout of OptionNames.
        var members = rows
            .Select(row => new ProductGroupMemberRow(
                row.Artikelnummer!,
                row.AuspraegungId,
                row.Bezeichnung,
                new[] { row.OptionValue1 ?? string.Empty, row.OptionValue2 ?? string.Empty, row.OptionValue3 ?? string.Empty },
                row.OwnProductId))
            .ToArray();

        // The total is read from the first row. A page past the end returns no rows and therefore
        // reports 0.
        return new ProductGroupMemberPage(members, rows.Length > 0 ? rows[0].Total : 0);
    }

    /// <summary>
    /// Pages through articles offered for adding to a group of this Mandant and shop. The query
    /// text comes from ProductGroupMaintenanceCommandBuilder and receives the same clamped paging
    /// and search parameters as GetMembersAsync.
    /// </summary>
    public async Task<ProductGroupCandidatePage> GetCandidatesAsync(int mandant, Int16 shopId, string? search, int page, int pageSize, CancellationToken cancellationToken)
    {
        var take = Math.Clamp(pageSize, 1, MaxPageSize);
        var skip = (Math.Max(page, 1) - 1) * take;

        var hasSearch = !string.IsNullOrWhiteSpace(search);
        var rows = await GetResultsAsync<CandidateProjection>(
            ProductGroupMaintenanceCommandBuilder.BuildMemberCandidateQuery(),
            new
            {
                language = OnlineDescriptionLanguage,
                mandant,
                shopId,
                hasSearch = hasSearch ? 1 : 0,
                like = hasSearch ? $"%{search!.Trim()}%" : string.Empty,
                offset = skip,
                pageSize = take,
            }) ?? Array.Empty<CandidateProjection>();

        var candidates = rows
            .Select(row => new ProductGroupCandidateRow(row.Artikelnummer!, row.Bezeichnung, row.HasOwnProduct))
            .ToArray();

        return new ProductGroupCandidatePage(candidates, rows.Length > 0 ? rows[0].Total : 0);
    }

    /// <summary>
    /// Searches lead candidates for an existing group using its Mandant and shop, with at most
    /// LeadCandidateLimit rows and no paging. An unknown group yields an empty list rather than a
    /// rejection.
    /// </summary>
    public async Task<IReadOnlyList<ProductGroupCandidateRow>> GetLeadCandidatesAsync(Guid groupUId, string? search, CancellationToken cancellationToken)
    {
        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return Array.Empty<ProductGroupCandidateRow>();
        }

        var hasSearch = !string.IsNullOrWhiteSpace(search);

        var rows = await GetResultsAsync<LeadCandidateProjection>(
            ProductGroupMaintenanceCommandBuilder.BuildLeadCandidateQuery(),
            new
            {
                language = OnlineDescriptionLanguage,
                mandant = group.Mandant,
                shopId = group.ShopId,
                groupUId,
                hasSearch = hasSearch ? 1 : 0,
                like = hasSearch ? $"%{search!.Trim()}%" : string.Empty,
                limit = LeadCandidateLimit,
            }) ?? Array.Empty<LeadCandidateProjection>();

        return rows
            .Select(row => new ProductGroupCandidateRow(row.Artikelnummer!, row.Bezeichnung, row.HasOwnProduct))
            .ToArray();
    }

    /// <summary>
    /// Validates every article before inserting any, so one failing article rejects the whole
    /// selection and nothing is written. Each accepted article is then inserted on seat 0 at the
    /// end of the sort order.
    /// </summary>
    public async Task<ProductGroupWriteResult> AddMembersAsync(Guid groupUId, IReadOnlyCollection<string> articleNumbers, CancellationToken cancellationToken)
    {
        var group = await GetGroupAsync(groupUId, cancellationToken);
        if (group is null)
        {
            return ProductGroupWriteResult.Rejected("Die Gruppe wurde nicht gefunden.");
        }

        // Distinct drops blanks and case-insensitive duplicates, so the per-article checks never
        // see the same article twice. A selection with nothing usable left is rejected.
        var candidates = Distinct(articleNumbers).ToArray();
        if (candidates.Length == 0)
        {
            return ProductGroupWriteResult.Rejected("Bitte zuerst Artikel auswählen.");
        }

        // Each check sees only stored rows, not the other articles of the same selection.
        foreach (var artikelnummer in candidates)
        {
            var problem = await CheckArticleAsync(group.Mandant, group.ShopId, groupUId, artikelnummer, isLeadArticle: false);
            if (problem is not null)
            {
                return ProductGroupWriteResult.Rejected(problem);
            }
        }

        var added = 0;
        foreach (var artikelnummer in candidates)
        {
            var statement = QueryBuilderFactory.GetSqlBuilder();
            statement.Parameters.Add("GroupUId", groupUId);
            statement.Parameters.Add("Mandant", group.Mandant);
            statement.Parameters.Add("ShopId", group.ShopId);
            statement.Parameters.Add("Artikelnummer", artikelnummer);
            statement.Parameters.Add("AuspraegungId", MemberVariationId);
            // SortOrder is the group's current maximum plus one, or 1 for an empty group.
            // Inserting A, B and C into a group whose last member has 4 gives them 5, 6 and 7.
            statement.AppendLine($"INSERT INTO {MemberTable} ([GroupUId],[Mandant],[ShopId],[Artikelnummer],[AuspraegungId],[SortOrder]) SELECT @GroupUId,@Mandant,@ShopId,@Artikelnummer,@AuspraegungId, ISNULL((SELECT MAX(m.[SortOrder]) FROM {MemberTable} m WHERE m.[GroupUId] = @GroupUId), 0) + 1");

            // The result is the sum of the counts ExecuteAsync reports for the single inserts.
            added += await ExecuteAsync(statement);
        }

        return ProductGroupWriteResult.Success(added);
    }

    /// <summary>
    /// Removes members by article number without loading the group first.
    /// ProductGroupMemberCommandBuilder builds one statement per distinct article, and the reported
    /// counts are summed.
    /// </summary>
    public async Task<ProductGroupWriteResult> RemoveMembersAsync(Guid groupUId, IReadOnlyCollection<string> articleNumbers, CancellationToken cancellationToken)
    {
        var candidates = Distinct(articleNumbers).ToArray();
        if (candidates.Length == 0)
        {
            return ProductGroupWriteResult.Rejected("Bitte zuerst Artikel auswählen.");
        }

        var removed = 0;
        foreach (var statement in candidates.Select(artikelnummer => ProductGroupMemberCommandBuilder.BuildRemoveMember(groupUId, artikelnummer)))
        {
            removed += await ExecuteAsync(statement);
        }

        return ProductGroupWriteResult.Success(removed);
    }

    /// <summary>
    /// One round trip for every rule a member or lead article has to meet. The article must exist
    /// in the Mandant; bundles and variant articles are never valid, and an article belongs to at
    /// most one group, either as its lead or as a member.
    /// </summary>
    private async Task<string?> CheckArticleAsync(int mandant, Int16 shopId, Guid groupUId, string artikelnummer, bool isLeadArticle)
    {
        // All six flags come back as one row of bits. The member and lead lookups are limited to
        // the same Mandant and shop, so an article grouped in another shop does not block it here.
        // IsLeadOfThisGroup looks only at this group.
        const string sql = """
            SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[KHKArtikel] A (NOLOCK)
                             WHERE A.[Mandant] = @mandant AND A.[Artikelnummer] = @artikelnummer)
                THEN 1 ELSE 0 END AS bit) AS ArticleExists,
                   CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[KHKArtikel] A (NOLOCK)
                             WHERE A.[Mandant] = @mandant AND A.[Artikelnummer] = @artikelnummer
                               AND ISNULL(A.[Stuecklistentyp], 0) = 2)
                THEN 1 ELSE 0 END AS bit) AS IsBundle,
                   CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[KHKArtikelVarianten] V (NOLOCK)
                             WHERE V.[Mandant] = @mandant AND V.[Artikelnummer] = @artikelnummer
                               AND V.[AuspraegungID] <> 0)
                THEN 1 ELSE 0 END AS bit) AS IsVariantArticle,
                   CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroupMember] m (NOLOCK)
                             WHERE m.[Mandant] = @mandant AND m.[ShopId] = @shopId
                               AND m.[Artikelnummer] = @artikelnummer)
                THEN 1 ELSE 0 END AS bit) AS IsMemberSomewhere,
                   CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroup] g (NOLOCK)
                             WHERE g.[Mandant] = @mandant AND g.[ShopId] = @shopId
                               AND g.[Artikelnummer] = @artikelnummer)
                THEN 1 ELSE 0 END AS bit) AS IsLeadSomewhere,
                   CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroup] g (NOLOCK)
                             WHERE g.[GroupUId] = @groupUId
                               AND g.[Artikelnummer] = @artikelnummer)
                THEN 1 ELSE 0 END AS bit) AS IsLeadOfThisGroup
            """;

        var check = await GetFirstResultAsync<ArticleCheckProjection>(
            sql,
            new { mandant, shopId, groupUId, artikelnummer });

        // Existence is checked first, so a missing article is reported as missing rather than by
        // one of the later messages. A null row also counts as missing.
        if (check is null || !check.ArticleExists)
        {
            return $"Den Artikel „{artikelnummer}“ gibt es in diesem Mandanten nicht.";
        }

        // IsBundle is set when Stuecklistentyp is 2, with NULL treated as 0.
        if (check.IsBundle)
        {
            return $"„{artikelnummer}“ ist eine Handelsstückliste. Sie kann nicht Teil einer Gruppe sein - ihr Produkt entsteht in der Stücklisten-Strecke.";
        }

        // Any variation row with an AuspraegungID other than 0 marks the article as a variant
        // article.
        if (check.IsVariantArticle)
        {
            return $"„{artikelnummer}“ ist ein Variantenartikel und bringt eigene Ausprägungen mit. Er kann nicht Teil einer Gruppe sein.";
        }

        // In lead mode, a member of any group is refused, as is the lead of a different group.
        // Being the lead of this very group passes.
        if (isLeadArticle)
        {
            if (check.IsMemberSomewhere)
            {
                return $"„{artikelnummer}“ ist bereits Mitglied einer Gruppe. Der Leitartikel trägt die Produktebene und darf nicht zugleich eine Variante sein.";
            }

            return check.IsLeadSomewhere && !check.IsLeadOfThisGroup
                ? $"„{artikelnummer}“ ist bereits Leitartikel einer anderen Gruppe."
                : null;
        }

        // Member mode refuses any existing membership or lead role, including the lead of this
        // same group, so the lead and the members of one group never overlap.
        if (check.IsMemberSomewhere)
        {
            return $"„{artikelnummer}“ gehört bereits einer Gruppe an. Ein Artikel kann nur in einer Gruppe sein.";
        }

        if (check.IsLeadSomewhere)
        {
            return $"„{artikelnummer}“ ist Leitartikel einer Gruppe und kann deshalb nicht Mitglied werden.";
        }

        return null;
    }

    /// <summary>
    /// Whether another member of the group already carries this value on the given axis.
    /// </summary>
    private Task<bool> IsOptionValueTakenAsync(Guid groupUId, string artikelnummer, int auspraegungId, int position, string optionValue)
    {
        // True when another member, identified by article and seat, already holds exactly this
        // value on this axis of the group. The NOT clause excludes the caller's own row.
        const string sql = """
            SELECT CAST(CASE WHEN EXISTS (
                       SELECT 1 FROM [dbo].[SC_Config_ProductGroupOptionValue] ov (NOLOCK)
                       WHERE ov.[GroupUId] = @groupUId
                         AND ov.[OptionPosition] = @position
                         AND ov.[OptionValue] = @optionValue
                         AND NOT (ov.[Artikelnummer] = @artikelnummer
                                  AND ov.[AuspraegungId] = @auspraegungId))
                   THEN 1 ELSE 0 END AS bit)
            """;

        return GetFirstResultAsync<bool>(
            sql,
            new { groupUId, position, optionValue, artikelnummer = artikelnummer.Trim(), auspraegungId });
    }

    /// <summary>
    /// Reads one axis value of the member row aliased m. Values are stored per position, so a
    /// member without a row for an axis reads as NULL there.
    /// </summary>
    private static string OptionValueExpression(int position)
    {
        // The position is an int spliced into the text, not a parameter. The callers pass 1, 2 and
        // 3, and the fragment needs the member aliased m.
        return $"""
            (SELECT ov.[OptionValue] FROM {OptionValueTable} ov (NOLOCK)
             WHERE ov.[GroupUId] = m.[GroupUId] AND ov.[Artikelnummer] = m.[Artikelnummer]
               AND ov.[AuspraegungId] = m.[AuspraegungId] AND ov.[OptionPosition] = {position})
            """;
    }

    /// <summary>
    /// Counts members missing a non-empty value on some declared axis of the group.
    /// </summary>
    private static string IncompleteMemberCountExpression => $$"""
        (SELECT COUNT(*) FROM {{MemberTable}} m (NOLOCK)
         WHERE m.[GroupUId] = g.[GroupUId]
           AND EXISTS (SELECT 1 FROM {{OptionTable}} o (NOLOCK)
                       WHERE o.[GroupUId] = g.[GroupUId]
                         AND NOT EXISTS (
                             SELECT 1 FROM {{OptionValueTable}} ov (NOLOCK)
                             WHERE ov.[GroupUId] = g.[GroupUId]
                               AND ov.[Artikelnummer] = m.[Artikelnummer]
                               AND ov.[AuspraegungId] = m.[AuspraegungId]
                               AND ov.[OptionPosition] = o.[OptionPosition]
                               AND ov.[OptionValue] <> N'')))
        """;

    /// <summary>
    /// A label takes precedence: label 'Main' on shop 2 gives 'Main (Shop 2)'. With neither a label
    /// nor a URL, only 'Shop 2' is shown.
    /// </summary>
    private static string DescribeShop(ShopProjection shop)
    {
        if (!string.IsNullOrWhiteSpace(shop.Label))
        {
            return $"{shop.Label.Trim()} (Shop {shop.ShopId})";
        }

        if (string.IsNullOrWhiteSpace(shop.ApiUrl))
        {
            return $"Shop {shop.ShopId}";
        }

        // The bare host is what a person actually recognises. Fall back to the raw value if it
        // isn't a URL we can read.
        return Uri.TryCreate(shop.ApiUrl, UriKind.Absolute, out var uri)
            ? $"{uri.Host} (Shop {shop.ShopId})"
            : $"{shop.ApiUrl} (Shop {shop.ShopId})";
    }

    /// <summary>
    /// With a lead article, the text is its description followed by the number, or the bare number
    /// when there is no description. Without a lead, the shop product id is shown, and a group with
    /// neither is labelled as new.
    /// </summary>
    private static string DescribeGroup(GroupListProjection group)
    {
        if (!string.IsNullOrWhiteSpace(group.Artikelnummer))
        {
            return string.IsNullOrWhiteSpace(group.Bezeichnung)
                ? group.Artikelnummer!
                : $"{group.Bezeichnung} ({group.Artikelnummer})";
        }

        return string.IsNullOrWhiteSpace(group.ShopifyProductId)
            ? "Neue Gruppe"
            : $"Ohne Leitartikel – {group.ShopifyProductId}";
    }

    /// <summary>
    /// Null and whitespace entries are dropped, the rest are trimmed, and case-insensitive
    /// duplicates are removed, keeping the first spelling. For example, ' a1', 'A1 ' and '' yield
    /// just 'a1'.
    /// </summary>
    private static IEnumerable<string> Distinct(IReadOnlyCollection<string> artikelnummern)
    {
        return artikelnummern
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// These projection records are filled by Dapper from the SQL aliases, so their parameter names
    /// must match the AS names in the queries.
    /// </summary>
    private sealed record ShopProjection(Int32 ShopId, Int32 Mandant, String? ApiUrl, String? Label);

    private sealed record GroupListProjection(
        Guid GroupUId,
        String? Artikelnummer,
        String? ShopifyProductId,
        String? Bezeichnung,
        Int32 MemberCount,
        Boolean IsManagedInErp);

    private sealed record GroupDetailProjection(
        Guid GroupUId,
        Int16 ShopId,
        Int16 Mandant,
        String? ShopifyProductId,
        String? Artikelnummer,
        String? LeadDescription,
        Boolean IsManagedInErp,
        Int32 MemberCount,
        String? OptionName1,
        String? OptionName2,
        String? OptionName3,
        Int32 IncompleteMemberCount,
        Int32 OwnProductMemberCount,
        Boolean IsInShop);

    /// <summary>
    /// Total repeats the COUNT(*) OVER() value on every row of the page.
    /// </summary>
    private sealed record MemberProjection(
        String? Artikelnummer,
        Int32 AuspraegungId,
        String? Bezeichnung,
        String? OptionValue1,
        String? OptionValue2,
        String? OptionValue3,
        String? OwnProductId,
        Int32 Total);

    private sealed record CandidateProjection(
        String? Artikelnummer,
        String? Bezeichnung,
        Boolean HasOwnProduct,
        Int32 Total);

    private sealed record LeadCandidateProjection(
        String? Artikelnummer,
        String? Bezeichnung,
        Boolean HasOwnProduct);

    /// <summary>
    /// Holds the single six-bit row returned by CheckArticleAsync. All six flags are false when the
    /// article does not exist.
    /// </summary>
    private sealed record ArticleCheckProjection(
        Boolean ArticleExists,
        Boolean IsBundle,
        Boolean IsVariantArticle,
        Boolean IsMemberSomewhere,
        Boolean IsLeadSomewhere,
        Boolean IsLeadOfThisGroup);
}
