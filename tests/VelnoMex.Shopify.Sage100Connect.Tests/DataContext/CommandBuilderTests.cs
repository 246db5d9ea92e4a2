/*
 * Tests the SQL text and Dapper parameters that the command builders produce for config tables,
 * manual jobs, manual sync requests, dashboard row counts, primary key tables, filters and product
 * group queries. Sql turns CRLF into LF so the expected strings can use \n, and Param reads a
 * bound value back from the builder's DynamicParameters. Some tests pull a literal out of one
 * builder's SQL with a regex and require another builder to use that same value, so the state one
 * command writes and the state another looks for stay in step without the test fixing the number.
 */
using System.Text;
using System.Text.RegularExpressions;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;

namespace VelnoMex.Shopify.Sage100Connect.Tests.DataContext;

public class CommandBuilderTests
{
    private static string Sql(IQueryBuilder builder) => builder.GetQueryCommand().Replace("\r\n", "\n");

    /// <summary>
    /// The parameter name is given without the @ prefix.
    /// </summary>
    private static object? Param(IQueryBuilder builder, string name) =>
        ((DynamicParameters)builder.GetQueryParameter()).Get<object?>(name);

    /// <summary>
    /// Mandant and Name form the row identity, only Value is editable, and an optional Rowversion
    /// column serves as the concurrency token; rows sort by Mandant.
    /// </summary>
    private static ConfigTableSchema Schema(bool withRowVersion) => new()
    {
        TableName = "[dbo].[SC_Config_Test]",
        SortColumns = ["Mandant"],
        Columns =
        [
            new() { ColumnName = "Mandant", Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new() { ColumnName = "Name", Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new() { ColumnName = "Value", Kind = ConfigColumnKind.Text, IsEditable = true },
            .. withRowVersion ? [new ConfigColumnSchema { ColumnName = "Rowversion", Kind = ConfigColumnKind.Text, IsConcurrencyToken = true }] : Array.Empty<ConfigColumnSchema>()
        ]
    };

    [Fact]
    public void ConfigTable_SelectCountsDuplicatesPerIdentity()
    {
        // The default identity mode partitions the duplicate count by the identity columns, while
        // FullTuple partitions by every column of the schema, here one without Rowversion.
        var keyed = ConfigTableCommandBuilder.BuildSelect(Schema(true));
        var tuple = ConfigTableCommandBuilder.BuildSelect(new ConfigTableSchema
        {
            TableName = "[dbo].[SC_Config_Test]", IdentityMode = ConfigRowIdentityMode.FullTuple, Columns = Schema(false).Columns
        });

        // Each row gets DuplicateCount__ from a windowed COUNT(*), the read uses NOLOCK, and ORDER
        // BY follows SortColumns.
        Assert.Equal("SELECT [Mandant], [Name], [Value], [Rowversion], COUNT(*) OVER (PARTITION BY [Mandant], [Name]) AS [DuplicateCount__]\n"
                     + "FROM [dbo].[SC_Config_Test] (NOLOCK)\nORDER BY [Mandant]\n", Sql(keyed));
        Assert.Contains("PARTITION BY [Mandant], [Name], [Value])", Sql(tuple));
    }

    [Fact]
    public void ConfigTable_WritesBindEveryValueAndMatchTheRow()
    {
        var schema = Schema(true);
        var row = new Dictionary<string, object?> { ["Mandant"] = 1, ["Name"] = "a", ["Value"] = "old", ["Rowversion"] = "r1" };

        // The insert leaves out the Rowversion token although the row has it, and binds each value
        // as pi_ plus the column name.
        var insert = ConfigTableCommandBuilder.BuildInsert(schema, row);
        Assert.Equal("INSERT INTO [dbo].[SC_Config_Test] ([Mandant], [Name], [Value])\nVALUES (@pi_Mandant, @pi_Name, @pi_Value)\n", Sql(insert));
        Assert.Equal("old", Param(insert, "pi_Value"));

        // Name in the new values is ignored because only Value is editable; SET binds v_
        // parameters, and WHERE matches the identity columns plus the token through e_ parameters.
        var update = ConfigTableCommandBuilder.BuildUpdate(schema, row, new Dictionary<string, object?> { ["Name"] = "b", ["Value"] = "new" });
        Assert.Equal("UPDATE [dbo].[SC_Config_Test]\nSET [Value] = @v_Value\n"
                     + "WHERE [Mandant] = @e_Mandant\nAND [Name] = @e_Name\nAND [Rowversion] = @e_Rowversion\n", Sql(update));
        Assert.Equal("new", Param(update, "v_Value"));
        Assert.Equal("r1", Param(update, "e_Rowversion"));

        // Without a concurrency token the whole expected row must still match.
        var delete = ConfigTableCommandBuilder.BuildDelete(Schema(false), row);
        // EXISTS with INTERSECT compares the columns one by one and treats two NULLs as equal,
        // which a chain of = comparisons would not.
        Assert.Equal("DELETE FROM [dbo].[SC_Config_Test]\n"
                     + "WHERE EXISTS (SELECT [Mandant], [Name], [Value] INTERSECT SELECT @e_Mandant, @e_Name, @e_Value)\n", Sql(delete));
        Assert.Equal("old", Param(delete, "e_Value"));

        // The number of rows to remove is bound as a parameter and caps the delete through TOP.
        var cleanup = ConfigTableCommandBuilder.BuildCleanupDuplicates(Schema(false), row, 2);
        Assert.StartsWith("DELETE TOP (@deleteCount__) FROM [dbo].[SC_Config_Test]\nWHERE EXISTS (", Sql(cleanup));
        Assert.Equal(2, Param(cleanup, "deleteCount__"));
    }

    [Fact]
    public void ManualJobs_ClaimTakesTheStateEnqueueWrites()
    {
        var enqueue = Sql(ManualJobCommandBuilder.BuildEnqueue(new ManualJobRequest { JobKind = "TransferAll", RequestedBy = "me" }));
        // The queued state is the numeric literal that enqueue writes right after @requestedBy.
        var written = Regex.Match(enqueue, @"@requestedBy, (\d+)\)").Groups[1].Value;

        var claim = Sql(ManualJobCommandBuilder.BuildClaimNext());
        // Claiming selects rows in that queued state and moves them to InProgress.
        Assert.Contains($"WHERE [ProcessingState] = {written}\n", claim);
        Assert.Contains($"SET [ProcessingState] = {(int)ConnectivityProcessingState.InProgress}\n", claim);
        // An open job is either queued or in progress, so a check for an existing open job covers
        // both states.
        Assert.Contains($"[ProcessingState] IN ({written}, {(int)ConnectivityProcessingState.InProgress})",
            Sql(ManualJobCommandBuilder.BuildOpenJobExists("TransferAll")));
        // A failure result moves the job to the Error state.
        Assert.Contains($"SET [ProcessingState] = {(int)ConnectivityProcessingState.Error}\n",
            Sql(ManualJobCommandBuilder.BuildComplete(Guid.NewGuid(), ManualJobExecutionResult.Failure("x"))));
    }

    [Fact]
    public void ManualSync_RecordRequestQueuesTheKeyOnceAndAModelRunSparesOneInProgress()
    {
        // The key names are given lower-case and sorted, and the values are looked up by those
        // names.
        string[] key = ["artikelnummer", "mandant"];
        var values = new Dictionary<string, string> { ["mandant"] = "1", ["artikelnummer"] = "A1" };

        var insert = ManualSyncCommandBuilder.BuildRecordInsert("Product", key, values, 2, 5);
        // The regex captures the second of the three numbers after @processingPriority as the
        // state the insert writes; ERP values follow the key order, so artikelnummer goes to erp1
        // and mandant to erp2, and erpKeyColumns joins the names with a semicolon.
        var written = int.Parse(Regex.Match(Sql(insert), @"@processingPriority,\n    \d+, (\d+), \d+, @erp1, @erp2, '', ").Groups[1].Value);
        Assert.Equal(("artikelnummer;mandant", "A1", "1"), (Param(insert, "erpKeyColumns"), Param(insert, "erp1"), Param(insert, "erp2")));

        // The guard against a second copy looks for the state the insert writes, with the same key values.
        var pending = ManualSyncCommandBuilder.BuildPendingRequestExists("Product", key, values, 2);
        // The written state may stand anywhere in the IN list.
        Assert.Matches($@"\[ProcessingState\] IN \(([\d, ]*, )?{written}(, [\d, ]*)?\)\n  AND \[Erp1\] = @erp1\n  AND \[Erp2\] = @erp2\n", Sql(pending));
        // The shop id is bound as a short.
        Assert.Equal(("A1", "1", (short)2), (Param(pending, "erp1"), Param(pending, "erp2"), Param(pending, "shopId")));

        var run = ManualSyncCommandBuilder.BuildModelRun("Product", ManualRunKind.CheckAndTransfer, "by me");
        // A model run skips rows that are already in progress.
        Assert.EndsWith($" WHERE [ModelName] = @modelName\n   AND [ProcessingState] <> {(int)ConnectivityProcessingState.InProgress}\n", Sql(run));
        Assert.Equal("Product", Param(run, "modelName"));
    }

    [Fact]
    public void Dashboard_CountsOnlyPrimaryKeyTablesAndQuotesTheName()
    {
        var approximate = DashboardCommandBuilder.BuildApproximateRowCounts();
        // The underscores are bracketed so LIKE matches them literally instead of as any single
        // character.
        Assert.Equal("SC[_]PrimaryKeys[_]%", Param(approximate, "tablePattern"));
        Assert.Contains("WHERE t.[name] LIKE @tablePattern", Sql(approximate));

        // A ] inside the table name is doubled so it stays within the bracketed identifier.
        Assert.Equal("SELECT COUNT_BIG(*)\nFROM [dbo].[SC_PrimaryKeys_A]]B]\n", Sql(DashboardCommandBuilder.BuildExactRowCount("SC_PrimaryKeys_A]B")));
    }

    [Fact]
    public void PrimaryKeys_DefinitionQuotesAndMappingInsertSkipsKnownKeys()
    {
        // The model name is written into the SQL as an N'' literal with its apostrophe doubled,
        // not bound as a parameter.
        Assert.Equal("SELECT * FROM [dbo].[SC_Config_PrimaryKeyDefinitions] WITH(READUNCOMMITTED) WHERE [ModelName] = N'O''Neil'",
            PrimaryKeyCommandBuilder.GetPrimaryKeyDefinition("O'Neil"));

        var sql = PrimaryKeyCommandBuilder.BuildMappingInsert("SC_PrimaryKeys_Product", new PrimaryKeyMappingQuery
        {
            FromClause = "[dbo].[Src] s",
            WhereClause = "s.[Mandant] = @mandant",
            ShopifyIdExpression = "s.[Gid]",
            ShopIdExpression = "@shopId",
            ErpKeyExpressions = new Dictionary<string, string> { ["Mandant"] = "s.[Mandant]", ["Artikelnummer"] = "s.[Nr]" }
        }).Replace("\r\n", "\n");

        // The column order is ShopifyId, ShopId, the ERP key columns in dictionary order, then
        // CreatedAt; NOT EXISTS skips source rows whose ERP key and shop id already have a
        // mapping, and the caller's WHERE clause is wrapped in parentheses and joined with AND.
        Assert.Equal("INSERT INTO [dbo].[SC_PrimaryKeys_Product] ([ShopifyId], [ShopId], [Mandant], [Artikelnummer], [CreatedAt])\n"
                     + "SELECT s.[Gid], @shopId, s.[Mandant], s.[Nr], getdate()\nFROM [dbo].[Src] s\nWHERE NOT EXISTS (\n"
                     + "    SELECT 1 FROM [dbo].[SC_PrimaryKeys_Product] AS [existing] WITH(READUNCOMMITTED)\n"
                     + "    WHERE [existing].[Mandant] = s.[Mandant] AND [existing].[Artikelnummer] = s.[Nr] AND [existing].[ShopId] = @shopId\n"
                     + ")\n  AND (s.[Mandant] = @mandant)\n", sql);
    }

    [Fact]
    public void DatabaseHelper_FilterOnATableQualifiedColumnUsesAPlainParameterName()
    {
        var filter = new StringBuilder();
        // The filter takes the table-qualified text "SC_Test.ShopId=3"; the column comes out
        // lower-case, and the parameter name joins table and column with an underscore instead of
        // a dot.
        DatabaseHelper.FilterAnd(filter, new DatabaseColumnDictionary([new DatabaseColumn("SC_Test.ShopId=3")]));

        Assert.Equal("[SC_Test].[shopid] = @SC_Test_shopid", filter.ToString());
    }

    [Fact]
    public void ProductGroups_CandidateQueriesUseOnlyTheBoundParameters()
    {
        // Collects the distinct parameter names after @, sorted, to compare them with the names
        // that are bound.
        static string[] Names(string sql) => Regex.Matches(sql, @"@(\w+)").Select(x => x.Groups[1].Value).Distinct().Order().ToArray();

        // The parameters that ProductGroupMaintenanceContext binds for each query.
        Assert.Equal(new[] { "groupUId", "hasSearch", "language", "like", "limit", "mandant", "shopId" },
            Names(ProductGroupMaintenanceCommandBuilder.BuildLeadCandidateQuery()));
        // Unlike the lead query, which uses groupUId and limit, the member query pages with offset
        // and pageSize.
        Assert.Equal(new[] { "hasSearch", "language", "like", "mandant", "offset", "pageSize", "shopId" },
            Names(ProductGroupMaintenanceCommandBuilder.BuildMemberCandidateQuery()));
    }
}
