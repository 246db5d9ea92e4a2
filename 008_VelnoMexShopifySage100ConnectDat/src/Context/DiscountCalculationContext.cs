/*
 * Moves discount-list article changes through a queue table. One step uses SQL Server change
 * tracking on KHKRabattlistenArtikel to copy the changed rows into SC_ArticleDiscountUpdateQueue.
 * The other step calls a stored procedure with a chunk size and returns the row count it reports.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class DiscountCalculationContext : DataContext, IDiscountCalculationContext
{
    public DiscountCalculationContext(IDatabaseContext databaseContext,
        IPrimaryKeyManager primaryKeyManager,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    public async Task<int> ProcessDiscountUpdatesAsync(int chunkSize)
    {
        // chunkSize reaches the procedure as its Count parameter.
        var parameters = new Dictionary<string, object?>
        {
            ["Count"] = chunkSize
        };

        var rowsAffected = await ExecuteProcedureAsync("[dbo].[SC_spProcessArticleDiscountUpdateQueue]", parameters);
        return rowsAffected;
    }

    public async Task WriteLatestChangesQueueAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion)
    {
        const string TrackedTable = "[dbo].[KHKRabattlistenArtikel]";
        const string QueueTable = "[dbo].[SC_ArticleDiscountUpdateQueue]";

        var insertQueueQuery = QueryBuilderFactory.GetSqlBuilder();
        // CHANGETABLE exposes the tracked table's key columns, Mandant and ID, which the join
        // matches. Because this is an inner join, changes whose row no longer exists in the
        // tracked table are not queued.
        insertQueueQuery
            .InsertInto(QueueTable, "Mandant", "ListeId", "Artikelnummer", "AuspraegungId", "AbMenge", "CreatedAt")
            .Select($"{TrackedTable}.Mandant, {TrackedTable}.ListeID, {TrackedTable}.Artikelnummer, {TrackedTable}.AuspraegungID, {TrackedTable}.AbMenge, GETDATE()")
            .From(TrackedTable)
            .AppendLine("INNER JOIN CHANGETABLE(CHANGES KHKRabattlistenArtikel, @LastSyncVersion) AS CT")
            .AppendLine("ON CT.Mandant = " + TrackedTable + ".Mandant")
            .AppendLine("AND CT.ID = " + TrackedTable + ".ID")
            .AppendLine("AND CT.SYS_CHANGE_VERSION <= @TargetSyncVersion");

        // CHANGETABLE returns changes after @LastSyncVersion, and the join keeps those at or below
        // @TargetSyncVersion. For example, 100 and 150 queue the versions 101 to 150.
        insertQueueQuery.Parameters.Add("TargetSyncVersion", currentChangeTrackingVersion);
        insertQueueQuery.Parameters.Add("LastSyncVersion", latestChangeTrackingVersion);

        await ExecuteAsync(insertQueueQuery);
    }
}
