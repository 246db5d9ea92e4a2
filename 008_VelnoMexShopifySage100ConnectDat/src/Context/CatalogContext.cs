/*
 * Reads and writes the per-store catalog rows in SC_Config_Catalog and their price-list links for
 * one tenant (Mandant). Read methods and single-column saves go through the DataContext base
 * helpers and query builders. The reconciliation of catalogs reported by Shopify instead opens its
 * own SqlConnection and runs every read, insert, update and delete inside one transaction. It
 * loads the store's rows once and matches each reported catalog by Shopify GID, ignoring case. It
 * inserts missing catalogs through a guarded INSERT that tolerates a parallel run, refreshes
 * matched rows, and deletes imported rows that were no longer reported before committing.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Holds no state of its own. Every query goes through the database context passed to the base
/// class, except the reconciliation, which builds a separate connection from that context's
/// connection string.
/// </summary>
public class CatalogContext : DataContext, ICatalogContext
{
    public CatalogContext(
        IDatabaseContext databaseContext,
        IPrimaryKeyManager primaryKeyManager,
        IQueryBuilderFactory queryBuilderFactory
    ) : base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    /// <summary>
    /// Alle Kataloge eines Mandanten fuer einen Store.
    /// </summary>
    public async Task<ICatalog[]> GetCatalogsAsync(int mandant, short shopId)
    {
        var builder = new SqlQueryBuilder<Catalog>();
        builder
            .Select("*")
            .From("[dbo].[SC_Config_Catalog]", true)
            .Where(x => x.Mandant, mandant)
            .Where(x => x.ShopId, shopId);

        var catalogs = await GetResultsAsync<Catalog>(builder);
        // A null result set becomes an empty array, so callers never receive null.
        return catalogs?.ToArray<ICatalog>() ?? [];
    }

    /// <summary>
    /// Alters-Check des Sync-Laufs: sind Kataloge ueberhaupt da, und wann wurden sie zuletzt
    /// abgeglichen? Die Abfrage liefert 1 (abgleichen) oder 0 (aktuell).
    /// </summary>
    public async Task<bool> IsCatalogSyncDueAsync(int mandant, short shopId, int maxAgeHours)
    {
        // MAX over no rows yields NULL, so a store with no catalogs at all counts as due. Only the
        // newest row matters, so one freshly synced catalog makes the whole store current.
        // Example: with maxAgeHours 24, a newest LastSyncedAt 30 hours before GETDATE() gives 1,
        // and 10 hours before gives 0.
        const string sql =
            "SELECT CASE\r\n" +
            "           WHEN MAX([LastSyncedAt]) IS NULL\r\n" +
            "             OR MAX([LastSyncedAt]) < DATEADD(HOUR, -@MaxAgeHours, GETDATE())\r\n" +
            "           THEN 1 ELSE 0\r\n" +
            "       END\r\n" +
            "FROM [dbo].[SC_Config_Catalog] (NOLOCK)\r\n" +
            "WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId";

        var result = await GetCountAsync(
            sql,
            // Der Store ist Teil der Bedingung – sonst stuende der Alters-Check eines Shops gegen
            // den Sync-Zeitpunkt eines anderen.
            new { Mandant = mandant, ShopId = shopId, MaxAgeHours = maxAgeHours }
        );

        // Any result other than exactly 1 reads as not due.
        return result == 1;
    }

    /// <summary>
    /// SageListeID je Shopify-Katalog eines Mandanten.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, int>> GetSagePriceListMapAsync(int mandant)
    {
        // The filter is on tenant only, so the map covers the catalogs of every shop of the
        // tenant. Catalogs without a price-list row do not appear in it.
        const string sql =
            "SELECT pl.[CatalogId], pl.[ListeID]\r\n" +
            "FROM [dbo].[SC_Config_CatalogPriceList] pl (NOLOCK)\r\n" +
            "INNER JOIN [dbo].[SC_Config_Catalog] c (NOLOCK) ON c.[CatalogId] = pl.[CatalogId]\r\n" +
            "WHERE c.[Mandant] = @mandant";

        var rows = await GetResultsAsync<CatalogPriceListRow>(
            sql,
            new { mandant }
        );

        // CatalogId is the dictionary key, so ToDictionary throws if one catalog has more than one
        // price-list row. A null result gives an empty map.
        return rows?.ToDictionary(r => r.CatalogId, r => r.ListeID) ?? new Dictionary<int, int>();
    }

    /// <summary>Shopify-GID des Katalogs.</summary>
    public Task SaveCatalogShopifyIdAsync(int mandant, int catalogId, string shopifyCatalogId) =>
        SaveCatalogColumnAsync(mandant, catalogId, "[ShopifyCatalogId]", shopifyCatalogId, stampPushed: true);

    /// <summary>Shopify-GID des Absatzkanals.</summary>
    public Task SaveCatalogPublicationIdAsync(int mandant, int catalogId, string publicationId) =>
        SaveCatalogColumnAsync(mandant, catalogId, "[ShopifyPublicationId]", publicationId, stampPushed: false);

    /// <summary>Shopify-GID der verknuepften Preisliste.</summary>
    public Task SaveCatalogPriceListIdAsync(int mandant, int catalogId, string priceListId) =>
        SaveCatalogColumnAsync(mandant, catalogId, "[ShopifyPriceListId]", priceListId, stampPushed: false);

    /// <summary>Fingerabdruck der nach Shopify gemeldeten Katalog-Definition.</summary>
    public Task SaveCatalogPushedHashAsync(int mandant, int catalogId, string pushedConfigHash) =>
        SaveCatalogColumnAsync(mandant, catalogId, "[PushedConfigHash]", pushedConfigHash, stampPushed: true);

    /// <summary>
    /// Uebernimmt den aus Shopify gelesenen Katalog-Bestand je Store. Zeilen werden ueber
    /// <c>[ShopifyCatalogId]</c> zugeordnet; fehlt eine passende Zeile, entsteht eine neue mit
    /// einem <see cref="DiscoveryKey"/>-Schluessel. Zeilen mit Herkunft Shopify werden
    /// aktualisiert, bei allen anderen laeuft nur der Sync-Zeitstempel mit.
    ///
    /// Aus der Shopify-Liste abgefallene importierte Zeilen werden geloescht. Gemeldet werden
    /// die Schluessel lokaler Kataloge, deren Shopify-Katalog nicht mehr geliefert wurde.
    /// </summary>
    /// <returns>Die Schluessel lokaler Kataloge ohne Shopify-Gegenstueck und die parallel angelegten Schluessel.</returns>
    public async Task<DiscoveryOutcome> UpsertDiscoveredCatalogsAsync(
        int mandant,
        short shopId,
        IReadOnlyCollection<DiscoveredCatalog> catalogs,
        CancellationToken cancellationToken)
    {
        var catalogsTable = "[dbo].[SC_Config_Catalog]";

        // A dedicated connection is used so that all statements below share one transaction and
        // are committed or rolled back together.
        await using var connection = new SqlConnection(DatabaseContext.DatabaseConnection.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

        try
        {
            // Snapshot of the store's rows taken before any change. Rows inserted later in this
            // run are not in it, so they never count toward deletion or the returned keys.
            var existingRows = await connection.QueryAsync<ExistingRow>(
                "SELECT [CatalogId], [CatalogKey], [Origin], [ShopifyCatalogId] AS ShopifyId FROM " + catalogsTable +
                " WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId",
                new { Mandant = mandant, ShopId = shopId },
                transaction: transaction);

            var existing = existingRows.ToArray();
            // Set of reported GIDs, compared ignoring case like the lookup below. It is used after
            // the loop to find rows that vanished from Shopify.
            var discoveredIds = catalogs.Select(c => c.ShopifyCatalogId).ToHashSet(System.StringComparer.OrdinalIgnoreCase);
            // Rows without a GID cannot be matched and are left out. If several rows share a GID
            // (ignoring case), only the first one returned is matched and updated.
            var existingByShopifyId = existing
                .Where(e => !string.IsNullOrEmpty(e.ShopifyId))
                .GroupBy(e => e.ShopifyId, System.StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), System.StringComparer.OrdinalIgnoreCase);

            // Schluessel, die ein paralleler Lauf zwischenzeitlich angelegt hat; der Aufrufer
            // bekommt sie gemeldet.
            var concurrentlyClaimedKeys = new List<string>();

            foreach (var catalog in catalogs)
            {
                // Example: a reported GID that differs from the stored one only in letter case
                // still finds the existing row.
                var row = existingByShopifyId.GetValueOrDefault(catalog.ShopifyCatalogId);

                if (row is null)
                {
                    // After this run's own successful insert the outcome carries no row. The new
                    // catalog therefore skips the update step below, since the INSERT already
                    // wrote its values.
                    var outcome = await InsertDiscoveredCatalogAsync(
                        connection, transaction, mandant, shopId, catalog);
                    if (outcome.WasClaimedConcurrently)
                    {
                        // When no row could be reloaded, the Shopify GID is reported instead of a
                        // catalog key.
                        concurrentlyClaimedKeys.Add(outcome.Row?.CatalogKey ?? catalog.ShopifyCatalogId);
                    }
                    row = outcome.Row;
                }

                if (row is null)
                {
                    continue;
                }

                // Reached for snapshot matches and for rows another run created. Both are
                // refreshed fully only if their origin is Shopify.
                await ApplyDiscoveredCatalogAsync(connection, transaction, mandant, shopId, row, catalog);
            }

            // Only Shopify-origin rows are removed: those with no GID and those whose GID was not
            // reported. Example: stored Shopify rows A and B, reported A and C, so B is deleted
            // and C was inserted above.
            var deletedCatalogIds = existing
                .Where(e => string.Equals(e.Origin, "Shopify", System.StringComparison.OrdinalIgnoreCase))
                .Where(e => string.IsNullOrEmpty(e.ShopifyId) || !discoveredIds.Contains(e.ShopifyId))
                .Select(e => e.CatalogId)
                .ToArray();

            foreach (var catalogId in deletedCatalogIds)
            {
                await connection.ExecuteAsync(
                    "DELETE FROM " + catalogsTable + " WHERE [CatalogId] = @CatalogId",
                    new { CatalogId = catalogId },
                    transaction: transaction);
            }

            // The commit happens only after every insert, update and delete has succeeded. Any
            // earlier exception lands in the catch and rolls all of them back.
            await transaction.CommitAsync(cancellationToken);

            // Computed from the pre-run snapshot: Local-origin rows that carry a GID Shopify no
            // longer reported. These rows stay in the table and are only returned to the caller.
            // Local rows without a GID are never included.
            var deletedKeys = existing
                .Where(e => string.Equals(e.Origin, "Local", System.StringComparison.OrdinalIgnoreCase))
                .Where(e => !string.IsNullOrEmpty(e.ShopifyId) && !discoveredIds.Contains(e.ShopifyId))
                .Select(e => e.CatalogKey)
                .ToArray();

            return new DiscoveryOutcome(deletedKeys, concurrentlyClaimedKeys);
        }
        catch
        {
            // The bare rethrow after rollback hands the original exception, including
            // cancellation, to the caller.
            try
            {
                await transaction.RollbackAsync(CancellationToken.None);
            }
            catch
            {
                // A failed rollback is not reported; the open transaction is undone when the
                // connection is disposed.
            }

            throw;
        }
    }

    /// <summary>
    /// Legt eine im Shop vorhandene, lokal aber unbekannte Katalogzeile an. <c>CatalogKey</c>
    /// kommt aus <see cref="DiscoveryKey.Derive"/>. Der Markt wird ueber die Shopify-Markt-GID
    /// des Stores aufgeloest; unbekannte Maerkte bleiben NULL. Nach einem erfolgreichen INSERT
    /// liefert das Ergebnis keine Zeile.
    /// </summary>
    private static async Task<InsertOutcome> InsertDiscoveredCatalogAsync(
        SqlConnection connection,
        System.Data.Common.DbTransaction transaction,
        int mandant,
        short shopId,
        DiscoveredCatalog catalog)
    {
        var catalogsTable = "[dbo].[SC_Config_Catalog]";
        var marketsTable = "[dbo].[SC_Config_Market]";
        // WHERE NOT EXISTS schuetzt unter READ COMMITTED nicht gegen zwei gleichzeitige Laeufe;
        // diesen seltenen Fall faengt der Unique Index ab (siehe catch).
        var key = DiscoveryKey.Derive(shopId, catalog.ShopifyCatalogId, "cat");
        // Origin is fixed to Shopify, which lets later runs update this row fully and delete it
        // once it is no longer reported.
        var parameters = new
        {
            Mandant = mandant,
            ShopId = shopId,
            CatalogKey = key,
            Title = catalog.Title,
            CurrencyCode = catalog.CurrencyCode,
            Enabled = catalog.Enabled,
            Origin = "Shopify",
            ShopifyCatalogId = catalog.ShopifyCatalogId,
            PublicationId = catalog.ShopifyPublicationId,
            PriceListId = catalog.ShopifyPriceListId,
            ShopifyMarketId = catalog.ShopifyMarketId,
        };

        try
        {
            // INSERT ... SELECT under WHERE NOT EXISTS inserts nothing when the store already has
            // a row with this GID, and then affects 0 rows. The market subquery yields NULL when
            // no market of this store carries the market GID.
            var inserted = await connection.ExecuteAsync(
                $@"INSERT INTO {catalogsTable}
    ([Mandant],[ShopId],[CatalogKey],[MarketId],[Title],[CurrencyCode],[Enabled],[Origin],[ShopifyCatalogId],[ShopifyPublicationId],[ShopifyPriceListId],[LastSyncedAt])
SELECT @Mandant,@ShopId,@CatalogKey,
       -- [ShopId] gehoert in die Bedingung: eine Shopify-GID ist JE STORE vergeben, zwei Shops
       -- desselben Mandanten koennen dieselbe numerische Markt-Id tragen. Genau deshalb fuehrt
       -- UX_SC_Config_Market_ShopifyMarketId die ShopId. Ohne sie haengte der Katalog des einen
       -- Shops an der Marktzeile des anderen, und TOP 1 entschiede das stillschweigend.
       (SELECT TOP 1 [MarketId] FROM {marketsTable}
         WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [ShopifyMarketId] = @ShopifyMarketId),
       @Title,@CurrencyCode,@Enabled,@Origin,@ShopifyCatalogId,@PublicationId,@PriceListId,getdate()
WHERE NOT EXISTS (SELECT 1 FROM {catalogsTable}
                   WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId
                     AND [ShopifyCatalogId] = @ShopifyCatalogId)",
                parameters,
                transaction: transaction);

            // One affected row means this run created the catalog itself.
            if (inserted > 0)
            {
                return new InsertOutcome(null, WasClaimedConcurrently: false);
            }
        }
        // Ein paralleler Sync-Lauf kann diesen Katalog zwischen NOT EXISTS-Pruefung und INSERT
        // angelegt haben; die Zeile stammt dann vom konkurrierenden Lauf, nicht von diesem.
        catch (SqlException duplicate) when (SqlErrorNumbers.IsUniqueKeyViolation(duplicate))
        {
            // Reads the competing row within the same transaction. If it still cannot be found,
            // the unique-key error is rethrown unchanged.
            var row = await FindCatalogByShopifyIdAsync(
                connection, transaction, mandant, shopId, catalog.ShopifyCatalogId);
            if (row is null)
            {
                throw;
            }

            return new InsertOutcome(row, WasClaimedConcurrently: true);
        }

        // Reached when NOT EXISTS saw a row that was missing from the snapshot, i.e. one created
        // after it was taken. That row is reloaded and flagged as concurrently claimed. The reload
        // is null if no matching row is found.
        var reloaded = await FindCatalogByShopifyIdAsync(
            connection, transaction, mandant, shopId, catalog.ShopifyCatalogId);
        return new InsertOutcome(reloaded, WasClaimedConcurrently: true);
    }

    /// <summary>
    /// Aktualisiert eine vorhandene Katalogzeile aus dem Shopify-Bestand. Zeilen anderer
    /// Herkunft bekommen nur den Sync-Zeitstempel.
    /// </summary>
    private static async Task ApplyDiscoveredCatalogAsync(
        SqlConnection connection,
        System.Data.Common.DbTransaction transaction,
        int mandant,
        short shopId,
        ExistingRow row,
        DiscoveredCatalog catalog)
    {
        var catalogsTable = "[dbo].[SC_Config_Catalog]";
        var marketsTable = "[dbo].[SC_Config_Market]";

        // Sage-eigene Vorbelegung bleibt unangetastet. Nur der Sync-Zeitstempel läuft mit.
        if (!string.Equals(row.Origin, "Shopify", System.StringComparison.OrdinalIgnoreCase))
        {
            await connection.ExecuteAsync(
                "UPDATE " + catalogsTable + " SET [LastSyncedAt] = getdate() WHERE [CatalogId] = @CatalogId",
                new { CatalogId = row.CatalogId },
                transaction: transaction);
            return;
        }

        // The market is re-resolved on every run. A catalog whose market GID no longer matches any
        // market row of this store gets MarketId NULL.
        await connection.ExecuteAsync(
            $@"UPDATE {catalogsTable}
   SET [Title] = @Title, [Enabled] = @Enabled, [CurrencyCode] = @CurrencyCode,
       [ShopifyPublicationId] = @PublicationId, [ShopifyPriceListId] = @PriceListId,
       -- [ShopId] wie im Insert: die Markt-GID ist je Store eindeutig, nicht je Mandant.
       [MarketId] = (SELECT TOP 1 [MarketId] FROM {marketsTable}
                      WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [ShopifyMarketId] = @ShopifyMarketId),
       [LastSyncedAt] = getdate()
 WHERE [CatalogId] = @CatalogId",
            new
            {
                Mandant = mandant,
                ShopId = shopId,
                CatalogId = row.CatalogId,
                Title = catalog.Title,
                Enabled = catalog.Enabled,
                CurrencyCode = catalog.CurrencyCode,
                PublicationId = catalog.ShopifyPublicationId,
                PriceListId = catalog.ShopifyPriceListId,
                ShopifyMarketId = catalog.ShopifyMarketId,
            },
            transaction: transaction);
    }

    /// <summary>Liest eine Katalogzeile des Stores gezielt ueber die Shopify-GID nach.</summary>
    private static Task<ExistingRow> FindCatalogByShopifyIdAsync(
        SqlConnection connection,
        System.Data.Common.DbTransaction transaction,
        int mandant,
        short shopId,
        string shopifyCatalogId)
    {
        // Returns null when no row matches. With several matches, the first row returned is used.
        return connection.QueryFirstOrDefaultAsync<ExistingRow>(
            "SELECT [CatalogId], [CatalogKey], [Origin], [ShopifyCatalogId] AS ShopifyId\r\n" +
            "FROM [dbo].[SC_Config_Catalog]\r\n" +
            "WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [ShopifyCatalogId] = @ShopifyCatalogId",
            new { Mandant = mandant, ShopId = shopId, ShopifyCatalogId = shopifyCatalogId },
            transaction: transaction);
    }

    /// <summary>
    /// Schreibt eine Spalte eines Katalogs. Mit <c>stampPushed</c> wird zusaetzlich
    /// <c>[LastPushedAt]</c> gesetzt.
    /// </summary>
    private async Task SaveCatalogColumnAsync(
        int mandant,
        int catalogId,
        string column,
        string value,
        bool stampPushed)
    {
        // Example: stampPushed true gives SET [ShopifyCatalogId] = @Value, [LastPushedAt] =
        // getdate(). With false, LastPushedAt is left untouched.
        var pushed = stampPushed ? ", [LastPushedAt] = getdate()" : string.Empty;

        var builder = new SqlQueryBuilder();
        // The column name goes into the SQL text itself, while value, tenant and id are
        // parameters. Callers therefore pass only the fixed bracketed column names of the public
        // save methods. Matching on tenant as well as CatalogId means an id belonging to another
        // tenant updates no row.
        builder.AppendLine($"UPDATE {"[dbo].[SC_Config_Catalog]"} SET {column} = @Value{pushed} WHERE [Mandant] = @Mandant AND [CatalogId] = @CatalogId");
        builder.Parameters.Add("Value", value);
        builder.Parameters.Add("Mandant", mandant);
        builder.Parameters.Add("CatalogId", catalogId);

        await ExecuteAsync(builder);
    }

    /// <summary>
    /// Row shape for the price-list join; its property names match the selected columns so Dapper
    /// can map them.
    /// </summary>
    private sealed class CatalogPriceListRow
    {
        public int CatalogId { get; init; }
        public int ListeID { get; init; }
    }

    /// <summary>
    /// Row is null after this run's own successful insert. WasClaimedConcurrently marks a row that
    /// another run created.
    /// </summary>
    private sealed record InsertOutcome(ExistingRow? Row, bool WasClaimedConcurrently);

    /// <summary>
    /// Zeilen, die schon im Store vorhanden sind, oder in diesem Lauf frisch angelegt wurden.
    /// </summary>
    private sealed class ExistingRow
    {
        public int CatalogId { get; init; }
        public string CatalogKey { get; init; } = string.Empty;
        /// <summary>
        /// Compared ignoring case against Shopify and Local. A row with any other value is only
        /// timestamped: it is never fully updated, deleted or reported.
        /// </summary>
        public string Origin { get; init; } = string.Empty;
        /// <summary>
        /// Filled from ShopifyCatalogId via the column alias. Null or empty means the row has no
        /// Shopify counterpart and is never matched.
        /// </summary>
        public string? ShopifyId { get; init; }
    }
}
