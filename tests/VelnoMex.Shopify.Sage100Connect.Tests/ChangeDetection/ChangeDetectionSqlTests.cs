/*
 * Checks the SQL that the change-detection command builders produce without running it against a
 * database. It covers the change-tracking probe for the scheduler, the insert of a model's pending
 * operations as change requests, the transfer-all preview and insert for one shop, the rule that
 * orders new requests for the same key, and parking and releasing of waiting requests. Each test
 * compares substrings of CommandText, with line endings made "\n" first where the expected text
 * spans lines, and reads values from the command's Parameters. Builders that need instances get
 * null for every dependency the test does not reach; only the primary key manager is an
 * NSubstitute substitute.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class ChangeDetectionSqlTests
{
    /// <summary>
    /// Table description of KHKArtikel with three columns, passed as the only source table to the
    /// pending-operations builder in the tests below.
    /// </summary>
    private static readonly ITable Articles = new Table("KHKArtikel",
    [
        new Column("KHKArtikel", "Mandant", DbType.Int16, "smallint", "smallint", 2, 0, 0, true, false),
        new Column("KHKArtikel", "Artikelnummer", DbType.String, "varchar", "varchar", 20, 0, 0, true, false),
        new Column("KHKArtikel", "Bezeichnung1", DbType.String, "varchar", "varchar", 50, 0, 0, false, true)
    ]);

    [Fact]
    public void ProbeChecksTheMappedColumnsOfErpTablesAndAnyChangeOfOwnTables()
    {
        // Version 50 is the upper bound and 40 the version the change table starts from, as the
        // assertions show. The ERP table gets a mapping for Bezeichnung1; the table
        // SC_ArticleDiscounts gets none.
        var erp = ChangeTrackingCommandBuilder.GetChangeTrackingSchedulerCommand(50, 40, "KHKArtikel", [new SourceMapping("KHKArtikel", "Bezeichnung1")]).CommandText;
        var own = ChangeTrackingCommandBuilder.GetChangeTrackingSchedulerCommand(50, 40, "SC_ArticleDiscounts", []).CommandText;

        // The ERP probe looks up the column id of the mapped column, while the probe for the table
        // without mappings has no column-mask check, so any change of its rows counts.
        Assert.Contains("FROM CHANGETABLE(CHANGES KHKArtikel, 40) AS ChangeTable", erp);
        Assert.Contains("WHERE SYS_CHANGE_VERSION <= 50", erp);
        Assert.Contains("OBJECT_ID('KHKArtikel'), 'Bezeichnung1', 'ColumnId')", erp);
        Assert.DoesNotContain("CHANGE_TRACKING_IS_COLUMN_IN_MASK", own);
    }

    [Fact]
    public async Task PendingOperationsOfAModelAreInsertedAsNewChangeRequests()
    {
        var model = new SynchronizedModel
        {
            ClassName = "Article", RootClassName = "Article", RealTimeLimit = 100, ModelPriority = ConnectivityModelPriority.High,
            ProcessingPriority = new ProcessingPriority { RealTimeProcessingPriorityValue = 5, MassInsertProcessingPriorityValue = 500 },
            CompleteSourceMappings = [new SourceMapping("KHKArtikel", "Bezeichnung1")]
        };
        // The tracking gives the version range: 40 becomes @Last_Sync_Version and 50 becomes
        // @Target_Sync_Version, as the last two assertions show.
        var tracking = new ChangeTracking { ModelName = "Article", ProcessingDescription = "", LastChangeTrackingVersion = 40, TargetChangeTrackingVersion = 50 };

        // The view name and the lower-case key columns decide the join. Each key column joins the
        // view to the change table (V.[mandant] = CT.[mandant] AND ...). The key list is written
        // as 'mandant;artikelnummer'.
        var command = await ChangeRequestCommandBuilder.GetInsertPendingOperationsCommandAsync(model, tracking, false, [Articles], "[dbo].[SC_vwData_Article]", ["mandant", "artikelnummer"]);
        var sql = command.CommandText.ReplaceLineEndings("\n");

        Assert.Contains("FROM CHANGETABLE(CHANGES KHKArtikel, @Last_Sync_Version) AS CT\nLEFT JOIN [dbo].[SC_vwData_Article] V", sql);
        Assert.Contains("ON V.[mandant] = CT.[mandant] AND V.[artikelnummer] = CT.[artikelnummer]", sql);
        Assert.Contains("OBJECT_ID('KHKArtikel'), 'Bezeichnung1', 'ColumnId')", sql);
        // The CASE chooses between the two ProcessingPriority values of the model, 500
        // (MassInsertProcessingPriorityValue) and 5 (RealTimeProcessingPriorityValue).
        Assert.Contains("THEN 500 ELSE 5 END", sql);
        Assert.Contains("INSERT INTO [dbo].[SC_ChangeRequests]", sql);
        // The temporary table is named after the class name and the target version: Article plus
        // 50 gives #PendingOperationsArticle50. The rows are inserted with the literal 0 after the
        // priority and source parameters.
        Assert.Contains("'mandant;artikelnummer',\n@PriorityValue,\n@ChangeRequestSource,\n0\nFROM #PendingOperationsArticle50", sql);
        // Both versions are stored as long parameters, so the expected values are written 40L and
        // 50L.
        Assert.Equal(40L, command.Parameters["@Last_Sync_Version"].Value);
        Assert.Equal(50L, command.Parameters["@Target_Sync_Version"].Value);
    }

    [Fact]
    public async Task ADeletedSourceRowWithoutViewRowStillFindsTheShopsOfItsMandant()
    {
        var model = new SynchronizedModel
        {
            ClassName = "Article", RootClassName = "Article", ProcessingPriority = new(), ModelPriority = default, CompleteSourceMappings = [new SourceMapping("KHKArtikel", "Bezeichnung1")]
        };
        var tracking = new ChangeTracking { ModelName = "Article", ProcessingDescription = "", LastChangeTrackingVersion = 40, TargetChangeTrackingVersion = 50 };

        // The view is LEFT JOINed, so for a deleted source row every V column is NULL.
        var command = await ChangeRequestCommandBuilder.GetInsertPendingOperationsCommandAsync(model, tracking, false, [Articles], "[dbo].[SC_vwData_Article]", ["mandant", "artikelnummer"]);

        // ISNULL(V.Mandant, CT.[mandant]) then falls back to the tenant key from the change table,
        // so the row still joins to the shops of that tenant instead of being lost in the INNER
        // JOIN.
        Assert.Contains("INNER JOIN [dbo].[SC_Config_Shops] Shops (NOLOCK)\nON Shops.Mandant = ISNULL(V.Mandant, CT.[mandant])\n", command.CommandText.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task TransferAllCountsOrInsertsTheShopsViewRows()
    {
        // Primary key definition in the shape the builder reads: one row with the key text
        // "Mandant;Artikelnummer" and its cache settings as strings.
        var keys = new DataTable();
        foreach (var column in new[] { "PrimaryKeyOfficeLine", "KeyCacheSize", "KeyCacheTimeout", "SearchCacheSize", "SearchCacheTimeout" })
            keys.Columns.Add(column);
        keys.Rows.Add("Mandant;Artikelnummer", "1", "1", "1", "1");
        var primaryKeys = Substitute.For<IPrimaryKeyManager>();
        primaryKeys.GetPrimaryKeyDefinitionAsync("Article").Returns(new PrimaryKeyDefinition("Article", keys));
        // Only the primary key manager is a real substitute here; the other dependencies are null,
        // so neither call below may touch them.
        var builder = new ChangeDetectionCommandBuilder(null!, primaryKeys, NullLogger<ChangeDetectionCommandBuilder>.Instance, null!);

        // Shop 3 with no approval mappings. The preview only counts the rows, while
        // TransferAllAsync also gets 70, which appears in the insert text.
        var preview = await builder.GetTransferAllCountAsync("Article", 3, Array.Empty<IShopObjectApprovalMapping>());
        var insert = await builder.TransferAllAsync("Article", 3, Array.Empty<IShopObjectApprovalMapping>(), 70);

        // The key columns come out lower-case and in the order artikelnummer, mandant, not in the
        // order of the definition. Each is cast to varchar(900).
        Assert.Contains("SELECT CAST(v.artikelnummer as varchar(900)), CAST(v.mandant as varchar(900)), ''", preview.CommandText);
        Assert.Contains("FROM [dbo].[SC_vwData_Article] v", preview.CommandText);
        Assert.Contains("WHERE v.[ShopId] = @ShopId", preview.CommandText);
        Assert.Contains("SELECT COUNT(0) FROM #items", preview.CommandText);
        // The preview fills #items and counts them, but writes no change requests.
        Assert.DoesNotContain("INSERT INTO [dbo].[SC_ChangeRequests]", preview.CommandText);
        // The shop id is bound as a short, so comparing with the int 3 would fail.
        Assert.Equal((short)3, preview.Parameters["@ShopId"].Value);
        // The insert stores its key list in the same order the preview selects it,
        // "artikelnummer;mandant".
        Assert.Equal("artikelnummer;mandant", insert.Parameters["@ErpKeyColumns"].Value);
        // The 70 given to TransferAllAsync is written literally, followed by the numeric values of
        // the transfer-all source and the New state.
        Assert.Contains($"70, {(int)ChangeRequestSource.ChangeRequestTransferAll}, {(int)ConnectivityProcessingState.New}\n", insert.CommandText.ReplaceLineEndings("\n"));
    }

    [Fact]
    public void OfTwoNewRequestsForOneKeyOnlyTheLaterWaitsForTheOther()
    {
        // Example for two New requests A and B on one key with equal CreatedAt and A.Guid <
        // B.Guid. Seen from B, A is in flight with the smaller Guid, so B waits. Seen from A, B
        // has neither an earlier time nor a smaller Guid, so A goes ahead. A request in any other
        // state than New always blocks.
        var sql = new ChangeDetectionCommandBuilder(null!, null!, NullLogger<ChangeDetectionCommandBuilder>.Instance, null!).GetPendingChangeRequestObjects(10).CommandText.ReplaceLineEndings("\n");

        Assert.Contains($"AND (InFlight.[ProcessingState] <> {(int)ConnectivityProcessingState.New} OR InFlight.[CreatedAt] < KeySource.[CreatedAt]\n"
                        + "        OR (InFlight.[CreatedAt] = KeySource.[CreatedAt] AND InFlight.[Guid] < KeySource.[Guid]))\n)", sql);
    }

    [Fact]
    public void ParkedChangeRequestsAreReleasedAsNewForTheirParentAndShop()
    {
        // A list holding only Guid.Empty is enough, since only the parameters and the text are
        // checked.
        var park = ChangeRequestCommandBuilder.GetParkWaitersCommand([Guid.Empty], "Product");
        var release = ChangeRequestCommandBuilder.GetReleaseWaitersCommand(2, "Product");

        // The state written when parking must equal the state the release looks for; otherwise
        // parked requests would never be released.
        Assert.Equal(park.Parameters["@State"].Value, release.Parameters["@WaitingState"].Value);
        Assert.Equal((short)ConnectivityProcessingState.New, release.Parameters["@NewState"].Value);
        Assert.Contains("[WaitingForParentModel] = @ParentModel", release.CommandText);
        // The parent model name and the shop id (as a short) limit the release to the waiters of
        // that parent in shop 2.
        Assert.Equal(("Product", (short)2), (release.Parameters["@ParentModel"].Value, release.Parameters["@ShopId"].Value));
    }
}
