/*
 * Reads, registers and updates sales-market rows in [dbo].[SC_Config_Market] for one mandant and
 * shop. Plain reads and single-column saves go through the base data context's query builder.
 * Discovery instead opens its own SQL connection and runs every statement through Dapper inside
 * one transaction. It reads the shop's existing rows once, then for each live Shopify market
 * matches a row by Shopify id, inserts a new row, or adopts a row another command inserted
 * meanwhile, and refreshes it. Before commit it deletes Shopify-origin rows that are no longer
 * live, and it returns the Local-origin keys left without a live market plus the keys adopted
 * concurrently.
 */
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    /// <summary>
    /// Data context for <see cref="IMarket" /> — the sales markets of a shop
    /// and their Shopify market IDs. Besides reading the markets it registers
    /// discovered Shopify markets and saves single market columns.
    /// </summary>
    public class MarketContext : DataContext, IMarketContext
    {
        public MarketContext(
            IDatabaseContext databaseContext,
            IPrimaryKeyManager primaryKeyManager,
            IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, primaryKeyManager, queryBuilderFactory)
        {
        }

        /// <summary>
        /// Gets all markets
        /// </summary>
        /// <param name="mandant">The mandant id</param>
        /// <param name="shopId">The shop id</param>
        /// <returns>The markets</returns>
        public async Task<IMarket[]> GetMarketsAsync(int mandant, short shopId)
        {
            // Both filters apply, so only the markets of one shop within one mandant are read.
            var query = new SqlQueryBuilder<Market>();
            query
                .Select()
                .From("[dbo].[SC_Config_Market]", noLock: true)
                .Where(x => x.Mandant, mandant)
                .Where(x => x.ShopId, shopId);

            var result = await GetResultsAsync<Market>(query);
            // A null result from the base context becomes an empty array, so callers never receive
            // null.
            return result?.ToArray<IMarket>() ?? Array.Empty<IMarket>();
        }

        /// <summary>
        /// Records the Shopify market id for a market (empty = cleared).
        /// Stamps <c>LastPushedAt</c>.
        /// </summary>
        public async Task SaveShopifyMarketIdAsync(int mandant, int marketId, string shopifyMarketId)
            => await SaveMarketColumnAsync(mandant, marketId, "[ShopifyMarketId]", shopifyMarketId, true);

        /// <summary>
        /// Records the hash of the configuration as pushed for a market.
        /// Stamps <c>LastPushedAt</c>.
        /// </summary>
        public async Task SaveMarketPushedHashAsync(int mandant, int marketId, string pushedConfigHash)
            => await SaveMarketColumnAsync(mandant, marketId, "[PushedConfigHash]", pushedConfigHash, true);

        /// <summary>
        /// Registers live Shopify markets as market rows in one transaction:
        /// unknown markets are inserted (or adopted when created concurrently),
        /// known rows are refreshed, Shopify-origin rows no longer live are
        /// deleted. Returns the keys of local-origin rows whose Shopify market
        /// disappeared and the keys of markets created concurrently.
        /// </summary>
        public async Task<DiscoveryOutcome> UpsertDiscoveredMarketsAsync(
            int mandant,
            short shopId,
            IReadOnlyCollection<DiscoveredMarket> markets,
            CancellationToken cancellationToken)
        {
            const string marketsTable = "[dbo].[SC_Config_Market]";

            // The connection is separate from the base context's connection, so every statement
            // below must pass the transaction; SqlClient refuses a command without it on a
            // connection with an open transaction.
            await using var connection = new Microsoft.Data.SqlClient.SqlConnection(this.DatabaseContext.DatabaseConnection.ConnectionString);
            await connection.OpenAsync(cancellationToken);
            await using var transaction = await connection.BeginTransactionAsync(cancellationToken);
            try
            {
                // This snapshot is read once, and matching, deletion and the orphan report all
                // work from it. Rows inserted during the loop below are never part of it.
                var existing = (await connection.QueryAsync<ExistingRow>(
                    $"SELECT [MarketId], [MarketKey], [Origin], [ShopifyMarketId] AS ShopifyId FROM {marketsTable} WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId",
                    new { Mandant = mandant, ShopId = shopId },
                    transaction: transaction)).ToArray();

                // Ids compare case-insensitively, so a live id "Abc" keeps a row stored as "ABC"
                // from being deleted.
                var discoveredIds = markets.Select(m => m.ShopifyMarketId).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Rows without a Shopify id can never be matched. If two rows share an id in any
                // casing, only the first one read is matched and refreshed.
                var existingByShopifyId = existing
                    .Where(e => !string.IsNullOrEmpty(e.ShopifyId))
                    .GroupBy(e => e.ShopifyId, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                var concurrentlyClaimedKeys = new List<string>();
                foreach (var market in markets)
                {
                    // A matched row of any origin is refreshed. An unmatched market is inserted or
                    // adopted.
                    if (!existingByShopifyId.TryGetValue(market.ShopifyMarketId, out var row))
                    {
                        var insert = await InsertDiscoveredMarketAsync(connection, transaction, mandant, shopId, market);
                        if (insert.WasClaimedConcurrently)
                        {
                            // When the adopted row could not be read back, the Shopify market id
                            // is reported instead of a market key.
                            concurrentlyClaimedKeys.Add(insert.Row?.MarketKey ?? market.ShopifyMarketId);
                        }

                        row = insert.Row;
                    }

                    // Row is null when this call inserted the market itself, because the insert
                    // already wrote every field and LastSyncedAt. It is also null when an adoption
                    // lookup found nothing, so only matched and adopted rows are refreshed.
                    if (row is not null)
                    {
                        await ApplyDiscoveredMarketAsync(connection, transaction, row, market);
                    }
                }

                // Disappearance: no longer live on Shopify.
                var defaultMarketIds = existing
                    .Where(e => string.Equals(e.Origin, "Shopify", StringComparison.OrdinalIgnoreCase)
                                && (string.IsNullOrEmpty(e.ShopifyId) || !discoveredIds.Contains(e.ShopifyId)))
                    .Select(e => e.MarketId);
                // Only Shopify-origin rows are deleted: those whose id is not live, and those with
                // no Shopify id at all. For example, Shopify rows with ids A and B and live ids
                // {A} delete B's row. Local and other origins are never deleted here.
                foreach (var marketId in defaultMarketIds)
                {
                    await connection.ExecuteAsync($"DELETE FROM {marketsTable} WHERE [MarketId] = @MarketId", new { MarketId = marketId }, transaction: transaction);
                }

                // Inserts, updates and deletes become visible together only here. Any exception
                // before this point undoes all of them.
                await transaction.CommitAsync(cancellationToken);

                // This is computed from the opening snapshot. Local rows whose Shopify market
                // vanished are reported but kept. For example, a Local row with id C and live ids
                // {A} returns its MarketKey.
                var orphanedLocalKeys = existing
                    .Where(e => string.Equals(e.Origin, "Local", StringComparison.OrdinalIgnoreCase)
                                && !string.IsNullOrEmpty(e.ShopifyId) && !discoveredIds.Contains(e.ShopifyId))
                    .Select(e => e.MarketKey)
                    .ToArray();
                return new DiscoveryOutcome(
                    orphanedLocalKeys,
                    concurrentlyClaimedKeys);
            }
            catch
            {
                // Every failure, including cancellation, rolls back the whole discovery and is
                // rethrown unchanged.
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
        /// Inserts a discovered market, adopting an existing row if one already
        /// owns its Shopify id (another command inserted the same market
        /// concurrently). Returns no row when this call inserted it, otherwise
        /// the adopted row flagged as created concurrently.
        /// </summary>
        private static async Task<InsertOutcome> InsertDiscoveredMarketAsync(
            SqlConnection connection,
            DbTransaction transaction,
            int mandant,
            short shopId,
            DiscoveredMarket market)
        {
            const string marketsTable = "[dbo].[SC_Config_Market]";
            // The NOT EXISTS guard skips the insert when a row with the same mandant, shop and
            // Shopify id already exists. A row committed by another command after the snapshot
            // then yields zero affected rows instead of a duplicate.
            var insertSql =
                $"""
                INSERT INTO {marketsTable}
                    ([Mandant],[ShopId],[MarketKey],[Name],[Handle],[CountryCodes],[Enabled],[Origin],[ShopifyMarketId],[LastSyncedAt])
                SELECT @Mandant,@ShopId,@MarketKey,@Name,@Handle,@CountryCodes,@Enabled,@Origin,@ShopifyMarketId,getdate()
                WHERE NOT EXISTS (SELECT 1 FROM {marketsTable}
                                   WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId
                                     AND [ShopifyMarketId] = @ShopifyMarketId)
                """;
            // The key is derived from the shop and Shopify ids, and Origin is fixed to Shopify.
            // Later discoveries may therefore refresh this row with Shopify fields or delete it
            // once the market vanishes.
            var parameters = new
            {
                Mandant = mandant,
                ShopId = shopId,
                MarketKey = DiscoveryKey.Derive(shopId, market.ShopifyMarketId, "mk"),
                market.Name,
                market.Handle,
                market.CountryCodes,
                market.Enabled,
                Origin = "Shopify",
                market.ShopifyMarketId
            };

            try
            {
                var rows = await connection.ExecuteAsync(insertSql, parameters, transaction: transaction);
                // Zero affected rows means the guard found a row. Control then falls through to
                // the final return, which adopts that row and flags it as concurrent, even when
                // the lookup returns null.
                if (rows > 0) return new InsertOutcome(null, false); // we created it
            }
            catch (SqlException ex) when (SqlErrorNumbers.IsUniqueKeyViolation(ex))
            {
                // A unique-key violation means another insert slipped past the guard. It counts as
                // a concurrent create only if a row with this Shopify id can now be read;
                // otherwise `throw;` rethrows the original exception.
                var created = await FindMarketByShopifyIdAsync(connection, transaction, mandant, shopId, market.ShopifyMarketId);
                if (created is null)
                {
                    throw; // not a discovery race
                }

                return new InsertOutcome(created, true); // someone created it between our read and insert
            }

            // Insert skipped because the row now exists (concurrent create) — adopt it.
            return new InsertOutcome(await FindMarketByShopifyIdAsync(connection, transaction, mandant, shopId, market.ShopifyMarketId), true);
        }

        /// <summary>
        /// Applies the mutation rules to an existing row: LastSyncedAt only for
        /// non-Shopify rows; a Shopify-origin row takes every Shopify field
        /// (Origin never flipped).
        /// </summary>
        private static async Task ApplyDiscoveredMarketAsync(
            SqlConnection connection,
            DbTransaction transaction,
            ExistingRow row,
            DiscoveredMarket market)
        {
            const string marketsTable = "[dbo].[SC_Config_Market]";

            // Rows of any non-Shopify origin keep their own name, handle, countries and enabled
            // flag; only their sync time moves.
            if (!string.Equals(row.Origin, "Shopify", StringComparison.OrdinalIgnoreCase))
            {
                await connection.ExecuteAsync(
                    $"UPDATE {marketsTable} SET [LastSyncedAt] = getdate() WHERE [MarketId] = @MarketId",
                    new { MarketId = row.MarketId }, transaction: transaction);
                return;
            }

            // Shopify-origin rows take every Shopify field. ShopifyMarketId, MarketKey and Origin
            // stay unchanged.
            await connection.ExecuteAsync(
                $"""
                UPDATE {marketsTable}
                   SET [Name] = @Name, [Handle] = @Handle, [CountryCodes] = @CountryCodes,
                       [Enabled] = @Enabled, [LastSyncedAt] = getdate()
                 WHERE [MarketId] = @MarketId
                """,
                new { MarketId = row.MarketId, market.Name, market.Handle,
                    market.CountryCodes, market.Enabled },
                transaction: transaction);
        }

        private static async Task<ExistingRow?> FindMarketByShopifyIdAsync(
            SqlConnection connection,
            DbTransaction transaction,
            int mandant,
            short shopId,
            string shopifyMarketId)
        {
            // This uses the same column list and alias as the snapshot so Dapper can fill
            // ExistingRow. It returns null when nothing matches, and because it runs inside the
            // transaction it sees this transaction's own inserts.
            return await connection.QueryFirstOrDefaultAsync<ExistingRow>(
                """
                SELECT [MarketId], [MarketKey], [Origin], [ShopifyMarketId] AS ShopifyId
                FROM [dbo].[SC_Config_Market]
                WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [ShopifyMarketId] = @ShopifyMarketId
                """,
                new { Mandant = mandant, ShopId = shopId, ShopifyMarketId = shopifyMarketId },
                transaction: transaction);
        }

        private async Task SaveMarketColumnAsync(int mandant, int marketId, string column, string value, bool stampPushed)
        {
            // Both public callers pass true, so each save also stamps LastPushedAt with the
            // database server's time.
            var stamp = stampPushed ? ", [LastPushedAt] = getdate()" : string.Empty;
            var builder = new SqlQueryBuilder();
            // The column name goes into the SQL text as given, while the value and keys are bound
            // as parameters. The filter has no ShopId, so the row is found by mandant and MarketId
            // alone.
            builder.AppendLine(
                $"UPDATE {"[dbo].[SC_Config_Market]"} SET {column} = @Value{stamp} WHERE [Mandant] = @Mandant AND [MarketId] = @MarketId");
            builder.Parameters.Add("Value", value);
            builder.Parameters.Add("Mandant", mandant);
            builder.Parameters.Add("MarketId", marketId);
            await this.ExecuteAsync(builder);
        }

        /// <summary>
        /// Dapper fills these properties by column name. ShopifyId receives ShopifyMarketId through
        /// the alias used in both queries, and it is null when that column is NULL.
        /// </summary>
        private sealed class ExistingRow
        {
            public int MarketId { get; init; }
            public string MarketKey { get; init; } = string.Empty;
            public string Origin { get; init; } = string.Empty;
            public string? ShopifyId { get; init; }
        }

        /// <summary>
        /// A discovered market's resulting row, plus whether it was created
        /// concurrently by another command.
        /// </summary>
        private sealed record InsertOutcome(ExistingRow? Row, bool WasClaimedConcurrently);
    }
}
