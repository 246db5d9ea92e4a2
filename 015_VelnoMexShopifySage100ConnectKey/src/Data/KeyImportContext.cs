/*
 * Runs one key-import pass for a single shop against SQL Server. ApplyAsync first has a stored
 * procedure fill the candidate table, then writes Shopify-to-Sage key mappings of four kinds
 * through the primary-key manager, optionally prunes duplicate keys against the stage table,
 * rebuilds the product-group tables and refreshes the conflict table, and finally packs the counts
 * into a KeyImportReport. Apart from the lazily resolved manager, the class keeps no state;
 * everything the steps share lives in SQL tables, chiefly the candidate, stage, conflict and
 * SC_Config_ProductGroup tables. The SQL is assembled from string constants such as MappableRows
 * and the group conditions, which expect the aliases candidate and g and the parameter @ShopId.
 * The order inside ApplyAsync matters: candidates must exist before any mapping or group statement
 * reads them, groups must be rewritten before the conflict statements compare against them, and
 * conflict counts are read only after the refresh.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using static VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const.TableNames;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Data;

/// <summary>
///     Runs the relink: it normalises the staged pages into the candidate table,
///     writes the mapping rows through the generic primary-key manager and records
///     the conflicts the staging run found in SQL.
/// </summary>
public class KeyImportContext : DataProvider, IKeyImportContext
{
    /// <summary>
    /// PrepareProcedure fills this table for the shop. Every mapping, group and conflict statement
    /// below reads from it, and IsGroupSupportedAsync inspects its columns through this same name.
    /// </summary>
    private const string CandidateTable = "[dbo].[SC_KeyImportCandidates]";
    /// <summary>
    /// Holds the conflicts of the last run per shop. RefreshConflictsAsync deletes and rewrites the
    /// shop's rows, and GetConflictCountsAsync summarises them.
    /// </summary>
    private const string ConflictTable = "[dbo].[SC_KeyImportConflicts]";
    /// <summary>
    /// Called once per run with the shop id and a 30-minute command timeout, before anything else
    /// reads the candidate table.
    /// </summary>
    private const string PrepareProcedure = "[dbo].[SC_spPrepareKeyImportCandidates]";
    private const string MappableRows = "candidate.[ShopId] = @ShopId AND candidate.[Reason] IS NULL AND candidate.[AuspraegungId] IS NOT NULL";

    /// <summary>
    /// Product filter used when the group columns exist. Bundles and group members are left out, so
    /// a variant that belongs to a group does not produce a Product key of its own through this
    /// filter.
    /// </summary>
    internal const string ProductMappableRows = MappableRows + " AND candidate.[IsBundle] = 0 AND candidate.[IsGroupMember] = 0";

    /// <summary>
    /// Product filter used when IsGroupSupportedAsync finds the group columns missing. It leaves
    /// out IsGroupMember because naming an absent column would make SQL Server reject the whole
    /// statement.
    /// </summary>
    internal const string ProductMappableRowsWithoutGroups = MappableRows + " AND candidate.[IsBundle] = 0";

    /// <summary>
    /// Bundle rows get their keys from this filter. Unlike the product filters it does not look at
    /// IsGroupMember, so it works whether or not the group columns exist.
    /// </summary>
    internal const string BundleMappableRows = MappableRows + " AND candidate.[IsBundle] = 1";

    /// <summary>
    ///     Eine in Sage gefuehrte Gruppe: ihr Leitartikel ist freigegeben.
    /// </summary>
    internal const string ManagedGroupCondition =
        "g.[Artikelnummer] IS NOT NULL" +
        " AND EXISTS (SELECT 1 FROM [dbo].[SC_vwArticleRelease] articleRelease WITH(NOLOCK)" +
        " WHERE articleRelease.[Mandant] = g.[Mandant]" +
        " AND articleRelease.[ShopId] = g.[ShopId]" +
        " AND articleRelease.[Artikelnummer] = g.[Artikelnummer])";

    /// <summary>
    /// A group is left alone by the run when it is managed in Sage or has never received a Shopify
    /// product id. The outer parentheses keep the OR together when the condition is joined with AND
    /// or negated with NOT, as GroupMemberClaimStatement does. Needs the alias g.
    /// </summary>
    internal const string UntouchedGroupCondition =
        $"({ManagedGroupCondition} OR g.[ShopifyProductId] IS NULL)";

    /// <summary>
    ///     Im Shop noch zwei Varianten einer Gruppe, in der dauerhaften Zuordnung
    ///     nur eine: die Gruppe wird in Sage gefuehrt und der Shop uebernimmt sie
    ///     in diese Richtung nicht zurueck.
    /// </summary>
    internal const string GroupDivergedReason = "GroupDivergedFromShop";

    /// <summary>
    /// Reason written by GroupMemberClaimStatement for a candidate whose article and AuspraegungId
    /// already belong to a member row of another group. It appears under this text in the report's
    /// conflict counts.
    /// </summary>
    internal const string GroupMemberHeldReason = "GroupMemberHeldByOtherGroup";

    /// <summary>
    /// FROM clause for the mapping queries; its alias candidate matches the one the filter
    /// constants expect.
    /// </summary>
    private const string CandidateSource = CandidateTable + " candidate WITH(NOLOCK)";
    /// <summary>
    /// Read by the duplicate resolution to tell which Shopify ids are still present in the shop.
    /// Rows are matched on ShopId and on the id column of the key kind.
    /// </summary>
    private const string StageTable = "[dbo].[SC_KeyImportStage]";

    /// <summary>
    /// Resolved on the first .Value access, which happens in InsertVariantKeysAsync; the SQL-only
    /// steps do not need it.
    /// </summary>
    private readonly Lazy<IPrimaryKeyManager> _primaryKeyManager;

    /// <summary>
    /// True when no member row of a different group holds the same Mandant, shop, Artikelnummer and
    /// AuspraegungId, so an article stays with one group. Needs the aliases candidate and g. In
    /// ProductGroupStatements the members of all touched groups of the shop are deleted just before
    /// this is evaluated, so a holder found here is normally a member of a group the run leaves
    /// alone.
    /// </summary>
    internal const string ArticleAlreadyHeldCondition =
        "NOT EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroupMember] holder WITH(NOLOCK)" +
        " WHERE holder.[Mandant] = candidate.[Mandant]" +
        " AND holder.[ShopId] = candidate.[ShopId]" +
        " AND holder.[Artikelnummer] = candidate.[Artikelnummer]" +
        " AND holder.[AuspraegungId] = candidate.[AuspraegungId]" +
        " AND holder.[GroupUId] <> g.[GroupUId])";

    /// <summary>
    /// Passes the database context and the query builder factory to DataProvider, and only stores
    /// the Lazy wrapper without resolving the manager.
    /// </summary>
    public KeyImportContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory,
        Lazy<IPrimaryKeyManager> primaryKeyManager) : base(databaseContext, queryBuilderFactory)
    {
        _primaryKeyManager = primaryKeyManager;
    }

    /// <summary>
    /// Drives one run for a shop and returns the report; stagedCount is copied into the report
    /// unchanged. Without snapshotStartedAt no duplicate keys are deleted and DuplicateKeysRemoved
    /// is 0, but undecided duplicates are still counted. The token is checked before the procedure,
    /// before each duplicate-key table, before the group batch and before the conflict batch. The
    /// mapping calls also receive it; the count queries at the end do not.
    /// </summary>
    public async Task<KeyImportReport> ApplyAsync(short shopId, int stagedCount, DateTime? snapshotStartedAt,
        CancellationToken cancellationToken)
    {
        // Must come first: every later statement reads the candidate rows this procedure writes
        // for the shop.
        await PrepareCandidatesAsync(shopId, cancellationToken);

        // A single answer for the whole run. It picks the product filter, decides whether groups
        // are written, and decides whether group conflicts and the managed-group count are
        // produced.
        var isGroupSupported = await IsGroupSupportedAsync();

        // All four mapping kinds read the same mappable candidate rows. Variant and inventory-item
        // keys keep the row's AuspraegungId; product and bundle keys collapse to one row per
        // article with AuspraegungId 0. Each call returns the count the manager reports for its
        // key kind.
        var variantsMapped = await InsertVariantKeysAsync(shopId, cancellationToken);
        var productsMapped = await InsertProductKeysAsync(shopId, isGroupSupported, cancellationToken);
        var bundlesMapped = await InsertBundleKeysAsync(shopId, cancellationToken);
        var inventoryItemsMapped = await InsertInventoryItemKeysAsync(shopId, cancellationToken);

        // Runs after the inserts, so keys written in this run count among an article's Shopify
        // ids. Only key rows created before snapshotStartedAt can be deleted, so rows written
        // after the snapshot began stay.
        var duplicatesRemoved = snapshotStartedAt.HasValue
            ? await ResolveDuplicateKeysAsync(shopId, snapshotStartedAt.Value, cancellationToken)
            : 0;

        // Placed after the mappings and before the conflict refresh, because the group conflict
        // statements compare the shop against the group and member rows this step leaves behind.
        var groupsRecorded = await ReplaceProductGroupsAsync(shopId, isGroupSupported, cancellationToken);

        // Rewrites the shop's conflict rows; GetConflictCountsAsync below reads what this step has
        // written.
        await RefreshConflictsAsync(shopId, isGroupSupported, cancellationToken);

        // The remaining counts are queried while the report is built. GroupsManaged is counted
        // only when groups are supported. DuplicateKeysUndecided is counted after the cleanup, so
        // it holds what the cleanup could not decide, or every duplicate when no snapshot start
        // was given.
        var report = new KeyImportReport
        {
            StagedCount = stagedCount,
            ProductsMapped = productsMapped,
            BundlesMapped = bundlesMapped,
            VariantsMapped = variantsMapped,
            InventoryItemsMapped = inventoryItemsMapped,
            GroupsRecorded = groupsRecorded,
            GroupsManaged = isGroupSupported ? await CountManagedProductGroupsAsync(shopId) : 0,
            DuplicateKeysRemoved = duplicatesRemoved,
            DuplicateKeysUndecided = await CountUndecidedDuplicateKeysAsync(shopId),
            Conflicts = await GetConflictCountsAsync(shopId)
        };

        return report;
    }

    /// <summary>
    /// The token is checked once before the call and is not passed to ExecuteProcedureAsync.
    /// </summary>
    private async Task PrepareCandidatesAsync(short shopId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await ExecuteProcedureAsync(PrepareProcedure, new Dictionary<string, object?>
            {
                ["ShopId"] = shopId
            },
            TimeSpan.FromMinutes(30));
    }

    /// <summary>
    /// Writes one ProductVariant key per mappable candidate row, taking the Shopify id from
    /// VariantId and the Sage key from Artikelnummer, AuspraegungId and Mandant. Only MappableRows
    /// filters here, so bundle rows and group-member rows get variant keys too.
    /// </summary>
    private Task<int> InsertVariantKeysAsync(short shopId, CancellationToken cancellationToken)
    {
        return _primaryKeyManager.Value.InsertMappingsFromQueryAsync("ProductVariant",
            new PrimaryKeyMappingQuery
            {
                FromClause = CandidateSource,
                WhereClause = MappableRows,
                ShopifyIdExpression = "candidate.[VariantId]",
                ShopIdExpression = "candidate.[ShopId]",
                ErpKeyExpressions = new Dictionary<string, string>
                {
                    ["Artikelnummer"] = "candidate.[Artikelnummer]",
                    ["AuspraegungId"] = "candidate.[AuspraegungId]",
                    ["Mandant"] = "candidate.[Mandant]"
                },
                Parameters = new Dictionary<string, object?>
                {
                    ["ShopId"] = shopId
                }
            }, cancellationToken);
    }

    /// <summary>
    /// Writes one Product key per shop, Artikelnummer and Mandant. If an article's rows point to
    /// several Shopify products, MIN picks the smallest id: rows with ProductId 7012 and 6980 for
    /// the same article yield 6980. The key's AuspraegungId is the literal 0. The filter depends on
    /// isGroupSupported, so group members are excluded only when IsGroupMember exists.
    /// </summary>
    private Task<int> InsertProductKeysAsync(short shopId, bool isGroupSupported,
        CancellationToken cancellationToken)
    {
        return _primaryKeyManager.Value.InsertMappingsFromQueryAsync("Product",
            new PrimaryKeyMappingQuery
            {
                FromClause = CandidateSource,
                WhereClause = isGroupSupported ? ProductMappableRows : ProductMappableRowsWithoutGroups,
                GroupByClause = "candidate.[ShopId], candidate.[Artikelnummer], candidate.[Mandant]",
                ShopifyIdExpression = "MIN(candidate.[ProductId])",
                ShopIdExpression = "candidate.[ShopId]",
                ErpKeyExpressions = new Dictionary<string, string>
                {
                    ["Artikelnummer"] = "candidate.[Artikelnummer]",
                    ["AuspraegungId"] = "0",
                    ["Mandant"] = "candidate.[Mandant]"
                },
                Parameters = new Dictionary<string, object?>
                {
                    ["ShopId"] = shopId
                }
            }, cancellationToken);
    }

    /// <summary>
    /// Same shape as the product keys, but for rows with IsBundle = 1 and stored under the key kind
    /// Bundle. It again produces one key per article with AuspraegungId 0 and the smallest
    /// ProductId.
    /// </summary>
    private Task<int> InsertBundleKeysAsync(short shopId, CancellationToken cancellationToken)
    {
        return _primaryKeyManager.Value.InsertMappingsFromQueryAsync("Bundle",
            new PrimaryKeyMappingQuery
            {
                FromClause = CandidateSource,
                WhereClause = BundleMappableRows,
                GroupByClause = "candidate.[ShopId], candidate.[Artikelnummer], candidate.[Mandant]",
                ShopifyIdExpression = "MIN(candidate.[ProductId])",
                ShopIdExpression = "candidate.[ShopId]",
                ErpKeyExpressions = new Dictionary<string, string>
                {
                    ["Artikelnummer"] = "candidate.[Artikelnummer]",
                    ["AuspraegungId"] = "0",
                    ["Mandant"] = "candidate.[Mandant]"
                },
                Parameters = new Dictionary<string, object?>
                {
                    ["ShopId"] = shopId
                }
            }, cancellationToken);
    }

    /// <summary>
    /// Like the variant keys, except that rows without an InventoryItemId are skipped, so a
    /// mappable variant may have a ProductVariant key and no InventoryItem key.
    /// </summary>
    private Task<int> InsertInventoryItemKeysAsync(short shopId, CancellationToken cancellationToken)
    {
        return _primaryKeyManager.Value.InsertMappingsFromQueryAsync("InventoryItem",
            new PrimaryKeyMappingQuery
            {
                FromClause = CandidateSource,
                WhereClause = $"{MappableRows} AND candidate.[InventoryItemId] IS NOT NULL",
                ShopifyIdExpression = "candidate.[InventoryItemId]",
                ShopIdExpression = "candidate.[ShopId]",
                ErpKeyExpressions = new Dictionary<string, string>
                {
                    ["Artikelnummer"] = "candidate.[Artikelnummer]",
                    ["AuspraegungId"] = "candidate.[AuspraegungId]",
                    ["Mandant"] = "candidate.[Mandant]"
                },
                Parameters = new Dictionary<string, object?>
                {
                    ["ShopId"] = shopId
                }
            }, cancellationToken);
    }

    private async Task<int> ReplaceProductGroupsAsync(short shopId, bool isGroupSupported, CancellationToken cancellationToken)
    {
        if (!isGroupSupported)
        {
            return 0;
        }

        var replaceStatement = ProductGroupStatements;

        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.AppendLine(replaceStatement);

        // Last cancellation point; the token is not passed to ExecuteAsync.
        cancellationToken.ThrowIfCancellationRequested();
        await ExecuteAsync(builder);

        return await CountProductGroupsAsync(shopId);
    }

    /// <summary>
    /// Built anew on each access from the constants. #groups holds one row per Mandant, shop and
    /// ProductId among mappable group-member rows, with MAX picking one name per option position;
    /// #untouched lists the groups the run must not change. Step 1 removes touched groups missing
    /// from #groups, children before group rows. Step 2 inserts new groups and stamps ModifiedAt on
    /// touched ones. Step 3 deletes and reinserts members, options and option values for all
    /// touched groups. SortOrder counts per group by Artikelnummer, then AuspraegungId: (A1,2),
    /// (A1,1), (B1,1) get 2, 1, 3. Options and values skip NULL and empty strings.
    /// </summary>
    internal static string ProductGroupStatements => $"""
        -- Die Gruppen dieses Laufs: je Produkt mit mehr als einem Artikel, dessen
        -- Zeilen alle zuordenbar sind.
        SELECT candidate.[Mandant]
             , candidate.[ShopId]
             , candidate.[ProductId]
             , MAX(candidate.[Option1Name]) AS [Option1Name]
             , MAX(candidate.[Option2Name]) AS [Option2Name]
             , MAX(candidate.[Option3Name]) AS [Option3Name]
        INTO #groups
        FROM {CandidateTable} candidate WITH(NOLOCK)
        WHERE {MappableRows} AND candidate.[IsGroupMember] = 1
        GROUP BY candidate.[Mandant], candidate.[ShopId], candidate.[ProductId];

        -- Die Gruppen, die dieser Lauf NICHT anfasst: die in Sage gefuehrten (ihr
        -- Leitartikel ist freigegeben) und die ohne Shopify-Produkt (in der
        -- Pflegemaske entstanden, noch nie uebertragen - der Abzug kann sie gar
        -- nicht kennen). Beide Gruende stehen an IsUntouchedByKeyImport.
        SELECT g.[GroupUId]
        INTO #untouched
        FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
        WHERE g.[ShopId] = @ShopId
          AND {UntouchedGroupCondition};

        -- 1. Was keine Gruppe mehr ist, verschwindet - samt allem, was daran hängt.
        --    Zuerst die Kinder, weil es bewusst keine Fremdschlüssel gibt: der
        --    Schlüsselimport schreibt in Häppchen und ohne umspannende Transaktion,
        --    und eine Beziehungsprüfung mitten darin machte einen halb fertigen Lauf
        --    zum Fehler statt zu einem unvollständigen Stand, den der nächste Lauf
        --    zu Ende bringt.
        DELETE ov
        FROM [dbo].[SC_Config_ProductGroupOptionValue] ov
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = ov.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId])
          AND NOT EXISTS (SELECT 1 FROM #groups n
                          WHERE n.[Mandant] = g.[Mandant]
                            AND n.[ShopId] = g.[ShopId]
                            AND n.[ProductId] = g.[ShopifyProductId]);

        DELETE o
        FROM [dbo].[SC_Config_ProductGroupOption] o
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = o.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId])
          AND NOT EXISTS (SELECT 1 FROM #groups n
                          WHERE n.[Mandant] = g.[Mandant]
                            AND n.[ShopId] = g.[ShopId]
                            AND n.[ProductId] = g.[ShopifyProductId]);

        DELETE m
        FROM [dbo].[SC_Config_ProductGroupMember] m
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = m.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId])
          AND NOT EXISTS (SELECT 1 FROM #groups n
                          WHERE n.[Mandant] = g.[Mandant]
                            AND n.[ShopId] = g.[ShopId]
                            AND n.[ProductId] = g.[ShopifyProductId]);

        -- Die Gruppenzeile zuletzt, und für eine geführte Gruppe GAR NICHT: sie kann
        -- im Abzug fehlen, weil sie es dort noch nie gab (in der Pflegemaske angelegt,
        -- noch nicht übertragen). Ohne diese Bedingung löschte der nächste Lauf sie
        -- binnen Stunden wieder weg, mitsamt dem eingetragenen Leitartikel.
        DELETE g
        FROM [dbo].[SC_Config_ProductGroup] g
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId])
          AND NOT EXISTS (SELECT 1 FROM #groups n
                          WHERE n.[Mandant] = g.[Mandant]
                            AND n.[ShopId] = g.[ShopId]
                            AND n.[ProductId] = g.[ShopifyProductId]);

        -- 2. Neue Gruppen anlegen. Bestehende bleiben unangetastet - ihr Leitartikel
        --    ist eine Eingabe und keine Ableitung aus dem Shop.
        INSERT INTO [dbo].[SC_Config_ProductGroup]
            ([Mandant], [ShopId], [ShopifyProductId])
        SELECT n.[Mandant], n.[ShopId], n.[ProductId]
        FROM #groups n
        WHERE NOT EXISTS (SELECT 1
                          FROM [dbo].[SC_Config_ProductGroup] g
                          WHERE g.[Mandant] = n.[Mandant]
                            AND g.[ShopId] = n.[ShopId]
                            AND g.[ShopifyProductId] = n.[ProductId]);

        -- Der Zeitstempel sagt aus, wann DIESER LAUF die Gruppe geschrieben hat. Für
        -- eine geführte Gruppe schreibt er nichts, also stempelt er auch nicht.
        UPDATE g
        SET g.[ModifiedAt] = getdate()
        FROM [dbo].[SC_Config_ProductGroup] g
        INNER JOIN #groups n
            ON n.[Mandant] = g.[Mandant]
            AND n.[ShopId] = g.[ShopId]
            AND n.[ProductId] = g.[ShopifyProductId]
        WHERE NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        -- 3. Mitglieder, Achsen und Werte je Gruppe neu setzen. Sie stammen
        --    vollständig aus dem Shop, deshalb ersetzen statt fortschreiben - aber nur
        --    für die Gruppen, die der Shop auch führt. Bei einer geführten Gruppe wäre
        --    genau das der Verlust: Mitglieder, Achsen, Optionswerte und Sortierung
        --    sind dort von Hand gepflegt, und der Abzug kennt den Stand erst, nachdem
        --    übertragen wurde.
        DELETE ov
        FROM [dbo].[SC_Config_ProductGroupOptionValue] ov
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = ov.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        DELETE o
        FROM [dbo].[SC_Config_ProductGroupOption] o
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = o.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        DELETE m
        FROM [dbo].[SC_Config_ProductGroupMember] m
        INNER JOIN [dbo].[SC_Config_ProductGroup] g ON g.[GroupUId] = m.[GroupUId]
        WHERE g.[ShopId] = @ShopId
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        INSERT INTO [dbo].[SC_Config_ProductGroupMember]
            ([GroupUId], [Mandant], [ShopId], [Artikelnummer], [AuspraegungId], [SortOrder])
        SELECT g.[GroupUId]
             , candidate.[Mandant]
             , candidate.[ShopId]
             , candidate.[Artikelnummer]
             , candidate.[AuspraegungId]
             -- Die Reihenfolge, in der die Varianten im Shop stehen, gibt der Abzug
             -- nicht her. Nach Artikelnummer ist wenigstens BESTIMMT - eine zufällige
             -- Reihenfolge würde die Varianten bei jedem Lauf anders sortieren.
             , ROW_NUMBER() OVER (PARTITION BY g.[GroupUId] ORDER BY candidate.[Artikelnummer], candidate.[AuspraegungId])
        FROM {CandidateTable} candidate WITH(NOLOCK)
        INNER JOIN [dbo].[SC_Config_ProductGroup] g
            ON g.[Mandant] = candidate.[Mandant]
            AND g.[ShopId] = candidate.[ShopId]
            AND g.[ShopifyProductId] = candidate.[ProductId]
        WHERE {MappableRows} AND candidate.[IsGroupMember] = 1
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId])
          -- Ein Artikel gehoert zu genau einer Gruppe. Haelt ihn schon eine, die
          -- dieser Lauf nicht anfasst, bleibt sie sein Halter - siehe
          -- ArticleAlreadyHeldCondition.
          AND {ArticleAlreadyHeldCondition};

        INSERT INTO [dbo].[SC_Config_ProductGroupOption]
            ([GroupUId], [OptionPosition], [OptionName])
        SELECT g.[GroupUId], p.[Position], p.[Name]
        FROM #groups n
        INNER JOIN [dbo].[SC_Config_ProductGroup] g
            ON g.[Mandant] = n.[Mandant]
            AND g.[ShopId] = n.[ShopId]
            AND g.[ShopifyProductId] = n.[ProductId]
        CROSS APPLY (VALUES (1, n.[Option1Name]),
                            (2, n.[Option2Name]),
                            (3, n.[Option3Name])) AS p([Position], [Name])
        WHERE p.[Name] IS NOT NULL AND p.[Name] <> N''
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        INSERT INTO [dbo].[SC_Config_ProductGroupOptionValue]
            ([GroupUId], [Artikelnummer], [AuspraegungId], [OptionPosition], [OptionValue])
        SELECT g.[GroupUId]
             , candidate.[Artikelnummer]
             , candidate.[AuspraegungId]
             , p.[Position]
             , p.[Value]
        FROM {CandidateTable} candidate WITH(NOLOCK)
        INNER JOIN [dbo].[SC_Config_ProductGroup] g
            ON g.[Mandant] = candidate.[Mandant]
            AND g.[ShopId] = candidate.[ShopId]
            AND g.[ShopifyProductId] = candidate.[ProductId]
        CROSS APPLY (VALUES (1, candidate.[Option1Value]),
                            (2, candidate.[Option2Value]),
                            (3, candidate.[Option3Value])) AS p([Position], [Value])
        WHERE {MappableRows}
          AND candidate.[IsGroupMember] = 1
          AND p.[Value] IS NOT NULL AND p.[Value] <> N''
          AND NOT EXISTS (SELECT 1 FROM #untouched untouched WHERE untouched.[GroupUId] = g.[GroupUId]);

        DROP TABLE #groups;
        DROP TABLE #untouched;
        """;

    /// <summary>
    /// Counts every group row of the shop, managed and untouched ones included, not only the groups
    /// this run wrote.
    /// </summary>
    private async Task<int> CountProductGroupsAsync(short shopId)
    {
        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.AppendLine("SELECT COUNT(*) " +
                           "FROM [dbo].[SC_Config_ProductGroup] WITH(NOLOCK) " +
                           "WHERE [ShopId] = @ShopId;");
        return await GetFirstResultAsync<int>(builder);
    }

    /// <summary>
    ///     Spalten der Kandidatentabelle, die der Gruppenimport braucht. Fehlen sie,
    ///     legt der Lauf keine Gruppen an.
    /// </summary>
    private static readonly string[] GroupColumnNames = ["IsGroupMember", "GroupRejectReason"];

    /// <summary>
    ///     Die Schluesseltabellen der Artikel: Produkte, Bundles, Varianten,
    ///     Inventory-Items, je mit der Spalte des Abzugs, die ihre Shopify-Id traegt.
    /// </summary>
    private static readonly (string Key, string IdColumn)[] ArticleKeyTables =
    {
        ("Product", "ProductId"),
        ("Bundle", "ProductId"),
        ("ProductVariant", "VariantId"),
        ("InventoryItem", "InventoryItemId")
    };

    /// <summary>
    ///     Loescht je Artikel-Schluessel mit mehreren Shopify-Ids die aelteren Zeilen,
    ///     deren Shopify-Id nicht im Abzug steht - sofern genau eine der Ids im Abzug
    ///     des Shops lebt. Liegt keine im Abzug, entscheidet die Anweisung nichts.
    /// </summary>
    internal static string BuildDuplicateResolutionStatement(string keyTable, string stageIdColumn)
    {
        // The inner query marked tags each of the shop's key rows with LivesInShop when its
        // ShopifyId occurs in the stage table for that shop under stageIdColumn. The query decided
        // then keeps the keys (Artikelnummer, AuspraegungId, Mandant, ShopId) that have more than
        // one distinct ShopifyId, exactly one of them live. Rows of those keys are deleted if they
        // were created before @SnapshotStartedAt and are absent from the stage. Example: ids 11
        // (staged) and 12 (older, unstaged) lose 12. With both unstaged or both staged, nothing is
        // deleted and CountUndecidedDuplicateKeysAsync still counts the key.
        return $"""
            DELETE keyRow
            FROM [dbo].[{keyTable}] keyRow
            INNER JOIN (
                SELECT marked.[Artikelnummer]
                     , marked.[AuspraegungId]
                     , marked.[Mandant]
                     , marked.[ShopId]
                FROM (
                    SELECT candidateKey.[Artikelnummer]
                         , candidateKey.[AuspraegungId]
                         , candidateKey.[Mandant]
                         , candidateKey.[ShopId]
                         , candidateKey.[ShopifyId]
                         , CASE WHEN stage.[ShopifyId] IS NULL THEN 0 ELSE 1 END AS [LivesInShop]
                    FROM [dbo].[{keyTable}] candidateKey WITH(NOLOCK)
                    LEFT JOIN (
                        SELECT DISTINCT [ShopId], [{stageIdColumn}] AS [ShopifyId]
                        FROM {StageTable} WITH(NOLOCK)
                    ) stage ON stage.[ShopId] = candidateKey.[ShopId]
                           AND stage.[ShopifyId] = candidateKey.[ShopifyId]
                    WHERE candidateKey.[ShopId] = @ShopId
                ) marked
                GROUP BY marked.[Artikelnummer]
                       , marked.[AuspraegungId]
                       , marked.[Mandant]
                       , marked.[ShopId]
                HAVING COUNT(DISTINCT marked.[ShopifyId]) > 1
                   AND COUNT(DISTINCT CASE WHEN marked.[LivesInShop] = 1
                                           THEN marked.[ShopifyId] END) = 1
            ) decided ON decided.[Artikelnummer] = keyRow.[Artikelnummer]
                     AND decided.[AuspraegungId] = keyRow.[AuspraegungId]
                     AND decided.[Mandant] = keyRow.[Mandant]
                     AND decided.[ShopId] = keyRow.[ShopId]
            WHERE keyRow.[ShopId] = @ShopId
              AND keyRow.[CreatedAt] < @SnapshotStartedAt
              AND NOT EXISTS (
                  SELECT 1
                  FROM {StageTable} stage WITH(NOLOCK)
                  WHERE stage.[ShopId] = keyRow.[ShopId]
                    AND stage.[{stageIdColumn}] = keyRow.[ShopifyId]);
            """;
    }

    /// <summary>
    /// Runs one delete batch per entry of ArticleKeyTables, in its order, and sums the counts
    /// ExecuteAsync returns. Each batch stands alone, so if the token is cancelled between tables,
    /// the deletions already made remain.
    /// </summary>
    private async Task<int> ResolveDuplicateKeysAsync(short shopId, DateTime snapshotStartedAt,
        CancellationToken cancellationToken)
    {
        var removed = 0;

        foreach (var definition in ArticleKeyTables)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var builder = QueryBuilderFactory.GetSqlBuilder();
            builder.Parameters.Add("ShopId", shopId);
            builder.Parameters.Add("SnapshotStartedAt", snapshotStartedAt);
            // SyncTables turns the key kind into its table name, and IdColumn names the stage
            // column that holds that kind's Shopify id, for example VariantId for ProductVariant.
            builder.AppendLine(BuildDuplicateResolutionStatement(SyncTables.GetPrimaryKeysTableName(definition.Key),
                definition.IdColumn));

            removed += await ExecuteAsync(builder);
        }

        return removed;
    }

    /// <summary>
    /// Counts, per key table, the shop's keys that still carry more than one distinct ShopifyId,
    /// and sums over the four tables; an article duplicated in both Product and ProductVariant
    /// therefore adds 2. The inner query yields one row per such key and the outer COUNT counts
    /// those rows.
    /// </summary>
    private async Task<int> CountUndecidedDuplicateKeysAsync(short shopId)
    {
        var undecided = 0;
        foreach (var definition in ArticleKeyTables)
        {
            var keyTable = SyncTables.GetPrimaryKeysTableName(definition.Key);
            var builder = QueryBuilderFactory.GetSqlBuilder();
            builder.Parameters.Add("ShopId", shopId);
            builder.AppendLine($"""
                SELECT COUNT(*) FROM (
                    SELECT 1 AS [x]
                    FROM [dbo].[{keyTable}] WITH(NOLOCK)
                    WHERE [ShopId] = @ShopId
                    GROUP BY [Artikelnummer], [AuspraegungId], [Mandant], [ShopId]
                    HAVING COUNT(DISTINCT [ShopifyId]) > 1
                ) [d];
                """);
            undecided += await GetFirstResultAsync<int>(builder);
        }

        return undecided;
    }

    // Die in Sage gefuehrten Gruppen des Shops.
    private async Task<int> CountManagedProductGroupsAsync(short shopId)
    {
        // Counts the shop's groups that meet ManagedGroupCondition, whether or not they have a
        // ShopifyProductId. ApplyAsync calls it only when groups are supported.
        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.AppendLine($"""
            SELECT COUNT(*)
            FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
            WHERE g.[ShopId] = @ShopId
              AND {ManagedGroupCondition};
            """);
        return await GetFirstResultAsync<int>(builder);
    }

    /// <summary>
    ///     Die Gruppen werden nur geschrieben, wenn die Kandidatentabelle alle
    ///     Gruppenspalten traegt.
    /// </summary>
    private async Task<bool> IsGroupSupportedAsync()
    {
        // Quotes each name as a Unicode literal, giving N'IsGroupMember', N'GroupRejectReason' for
        // the IN list.
        var columnNames = string.Join(", ", GroupColumnNames.Select(columnName => $"N'{columnName}'"));

        // OBJECT_ID resolves the bracketed candidate table name. If the table does not exist it
        // yields NULL, no column matches, and the count is 0.
        var sql = $"""
            SELECT COUNT(*)
            FROM sys.columns WITH(NOLOCK)
            WHERE [object_id] = OBJECT_ID(N'{CandidateTable}')
              AND [name] IN ({columnNames});
            """;

        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.AppendLine(sql);

        // Support requires every listed column. With both present the count is 2 and equals the
        // array length; with one missing it is 1, and groups are switched off for the run.
        return await GetFirstResultAsync<int>(builder) == GroupColumnNames.Length;
    }

    /// <summary>
    /// Builds one batch: the shop's previous conflict rows are deleted, each candidate row with a
    /// Reason is copied in with the current time, and when groups are supported the two group
    /// checks are appended. The delete comes first so conflicts of earlier runs do not pile up. The
    /// group checks see the member rows ReplaceProductGroupsAsync has just written.
    /// </summary>
    private async Task RefreshConflictsAsync(short shopId, bool isGroupSupported, CancellationToken cancellationToken)
    {
        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.AppendLine($"""
            DELETE FROM {ConflictTable} WHERE [ShopId] = @ShopId;

            INSERT INTO {ConflictTable}
                ([ShopId], [Mandant], [VariantId], [ProductId], [Sku], [Artikelnummer],
                 [AuspraegungId], [Reason], [Detail], [DetectedAt])
            SELECT candidate.[ShopId]
                 , candidate.[Mandant]
                 , candidate.[VariantId]
                 , candidate.[ProductId]
                 , candidate.[Sku]
                 , candidate.[Artikelnummer]
                 , candidate.[AuspraegungId]
                 , candidate.[Reason]
                 , candidate.[Detail]
                 , getdate()
            FROM {CandidateTable} candidate WITH(NOLOCK)
            WHERE candidate.[ShopId] = @ShopId
              AND candidate.[Reason] IS NOT NULL;
            """);

        if (isGroupSupported)
        {
            // Added only when supported, because both statements read IsGroupMember. This one
            // reports each managed group with a Shopify product whose set of Artikelnummer and
            // AuspraegungId pairs differs, in either direction, from the shop's mappable member
            // rows. Its detail gives both counts, for example 3 variants in the shop against 2
            // members in Sage.
            builder.AppendLine(GroupDivergenceStatement);
            // Reports each mappable member row whose Shopify product belongs to a touched group
            // while a member row of another group already holds its article. These are the rows
            // ArticleAlreadyHeldCondition kept out of the member insert.
            builder.AppendLine(GroupMemberClaimStatement);
        }

        // The only cancellation point of this method; ExecuteAsync is not given the token.
        cancellationToken.ThrowIfCancellationRequested();
        await ExecuteAsync(builder);
    }

    /// <summary>
    ///     Meldet die Artikel, die der Shop unter einer Gruppe fuehrt, die dieser
    ///     Lauf anfasst, die in Sage aber schon an einer anderen Gruppe haengen.
    /// </summary>
    internal static string GroupMemberClaimStatement => $"""

        INSERT INTO {ConflictTable}
            ([ShopId], [Mandant], [VariantId], [ProductId], [Sku], [Artikelnummer],
             [AuspraegungId], [Reason], [Detail], [DetectedAt])
        SELECT candidate.[ShopId]
             , candidate.[Mandant]
             , candidate.[VariantId]
             , candidate.[ProductId]
             , candidate.[Sku]
             , candidate.[Artikelnummer]
             , candidate.[AuspraegungId]
             , '{GroupMemberHeldReason}'
             , CONCAT(
                   N'Der Shop fuehrt den Artikel unter dem Produkt ',
                   candidate.[ProductId],
                   N'. In Sage haengt er bereits an der Gruppe ',
                   CONVERT(nvarchar(36), holder.[GroupUId]),
                   N', die dieser Lauf nicht anfasst. Die Zuordnung aus dem Shop wurde NICHT uebernommen.')
             , getdate()
        FROM {CandidateTable} candidate WITH(NOLOCK)
        INNER JOIN [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
            ON g.[Mandant] = candidate.[Mandant]
            AND g.[ShopId] = candidate.[ShopId]
            AND g.[ShopifyProductId] = candidate.[ProductId]
        INNER JOIN [dbo].[SC_Config_ProductGroupMember] holder WITH(NOLOCK)
            ON holder.[Mandant] = candidate.[Mandant]
            AND holder.[ShopId] = candidate.[ShopId]
            AND holder.[Artikelnummer] = candidate.[Artikelnummer]
            AND holder.[AuspraegungId] = candidate.[AuspraegungId]
            AND holder.[GroupUId] <> g.[GroupUId]
        WHERE {MappableRows} AND candidate.[IsGroupMember] = 1
          AND NOT {UntouchedGroupCondition};
        """;

    /// <summary>
    ///     Der Shop führt eine Gruppe, die Sage nicht so führt: die Varianten am
    ///     Shopify-Produkt und die Mitglieder in Sage weichen voneinander ab. Daneben
    ///     benennt die Meldung ausdrücklich die Gegenrichtung - die Gruppe gehört
    ///     Sage, der Shop übernimmt sie nicht zurück.
    /// </summary>
    internal static string GroupDivergenceStatement => $"""

        INSERT INTO {ConflictTable}
            ([ShopId], [Mandant], [VariantId], [ProductId], [Sku], [Artikelnummer],
             [AuspraegungId], [Reason], [Detail], [DetectedAt])
        SELECT g.[ShopId]
             , g.[Mandant]
             , NULL
             , g.[ShopifyProductId]
             , NULL
             , g.[Artikelnummer]
             , NULL
             , '{GroupDivergedReason}'
             , CONCAT(
                   N'Der Shop zeigt ',
                   (SELECT COUNT(*) FROM {CandidateTable} candidate WITH(NOLOCK)
                    WHERE {MappableRows}
                      AND candidate.[IsGroupMember] = 1
                      AND candidate.[ProductId] = g.[ShopifyProductId]),
                   N' Varianten, in Sage sind ',
                   (SELECT COUNT(*) FROM [dbo].[SC_Config_ProductGroupMember] groupMember WITH(NOLOCK)
                    WHERE groupMember.[GroupUId] = g.[GroupUId]),
                   N' Mitglieder gepflegt. Die Gruppe wird in Sage gefuehrt - der Abzug wurde NICHT uebernommen.')
             , getdate()
        FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
        WHERE g.[ShopId] = @ShopId
          AND g.[ShopifyProductId] IS NOT NULL
          AND {ManagedGroupCondition}
          AND (EXISTS (SELECT candidate.[Artikelnummer], candidate.[AuspraegungId]
                       FROM {CandidateTable} candidate WITH(NOLOCK)
                       WHERE {MappableRows}
                         AND candidate.[IsGroupMember] = 1
                         AND candidate.[ProductId] = g.[ShopifyProductId]
                       EXCEPT
                       SELECT groupMember.[Artikelnummer], groupMember.[AuspraegungId]
                       FROM [dbo].[SC_Config_ProductGroupMember] groupMember WITH(NOLOCK)
                       WHERE groupMember.[GroupUId] = g.[GroupUId])
               OR EXISTS (SELECT groupMember.[Artikelnummer], groupMember.[AuspraegungId]
                          FROM [dbo].[SC_Config_ProductGroupMember] groupMember WITH(NOLOCK)
                          WHERE groupMember.[GroupUId] = g.[GroupUId]
                          EXCEPT
                          SELECT candidate.[Artikelnummer], candidate.[AuspraegungId]
                          FROM {CandidateTable} candidate WITH(NOLOCK)
                          WHERE {MappableRows}
                            AND candidate.[IsGroupMember] = 1
                            AND candidate.[ProductId] = g.[ShopifyProductId]));
        """;

    /// <summary>
    /// Returns one entry per distinct Reason with its number of rows, most frequent first. Group
    /// conflict reasons are counted the same way as the reasons copied from the candidates.
    /// </summary>
    private async Task<KeyImportConflictCount[]> GetConflictCountsAsync(
        short shopId)
    {
        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.AppendLine($"""
            SELECT conflict.[Reason] AS [Reason]
                 , COUNT(*)          AS [Occurrences]
            FROM {ConflictTable} conflict WITH(NOLOCK)
            WHERE conflict.[ShopId] = @ShopId
            GROUP BY conflict.[Reason]
            ORDER BY COUNT(*) DESC;
            """);
        // A null result from GetResultsAsync becomes an empty array, so the report never holds
        // null for Conflicts.
        return await GetResultsAsync<KeyImportConflictCount>(builder) ?? [];
    }
}
