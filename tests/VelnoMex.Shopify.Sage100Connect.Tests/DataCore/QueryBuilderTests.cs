/*
 * Pins the exact SQL text and parameters produced by the builders that QueryBuilderFactory hands
 * out for a mapped row type. TestRow maps to table SC_Test, renames Name to column Bez through
 * Column, and leaves out Label through ColumnIgnore, so each expected statement shows whether a
 * builder honours those attributes. Single-row builders return DynamicParameters whose names carry
 * a prefix per clause kind. The bulk builders pass the model collection itself as the parameter
 * object, which Dapper executes once per element.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.View;

namespace VelnoMex.Shopify.Sage100Connect.Tests.DataCore;

public class QueryBuilderTests
{
    [Table("SC_Test")]
    public class TestRow
    {
        public Guid Guid { get; set; }
        public short ShopId { get; set; }
        [Column("Bez")] public string Name { get; set; } = "";
        [ColumnIgnore] public string Label => Name;
    }

    private static readonly ViewOverrideRegistry Registry = new();
    private readonly QueryBuilderFactory _factory = new(Registry);

    /// <summary>
    /// Converts Windows line endings so the expected strings can use \n whatever separator the
    /// builder appends.
    /// </summary>
    private static string Sql(object builder) => builder.ToString()!.Replace("\r\n", "\n");

    /// <summary>
    /// Only single-row builders return DynamicParameters; the bulk tests compare references
    /// instead, because this cast would not apply to them.
    /// </summary>
    private static object? Param(object parameters, string name) =>
        ((DynamicParameters)parameters).Get<object>(name);

    [Fact]
    public void Select_WithWhereAndOrder()
    {
        var builder = _factory.GetSelectBuilder<TestRow>()
            .Select(true)
            .Where(x => x.ShopId, "=", (short)3)
            .Where(x => x.Name, "<>", "a")
            .AppendLine("ORDER BY [Bez]");

        // Select(true) lists the mapped columns, with Bez for Name and no Label, and adds NOLOCK;
        // this builder names Where parameters p plus the column, so the renamed column gives pBez.
        Assert.Equal("SELECT [Guid], [ShopId], [Bez] FROM [SC_Test] (NOLOCK)\nWHERE [ShopId] = @pShopId\nAND [Bez] <> @pBez\nORDER BY [Bez]\n", Sql(builder));
        Assert.Equal((short)3, Param(builder.GetQueryParameter(), "pShopId"));
        Assert.Equal("a", Param(builder.GetQueryParameter(), "pBez"));
    }

    [Fact]
    public void SqlBuilder_SelectsFiltersAndGroups()
    {
        var builder = _factory.GetSqlBuilder<TestRow>()
            .Select()
            .From("[dbo].[SC_Test]", noLock: false)
            .Where(x => x.ShopId, (short)2)
            .GroupBy(x => x.ShopId);

        // The SqlBuilder's Where uses the pw_ prefix, and noLock: false keeps the table hint out
        // of the FROM clause.
        Assert.Equal("SELECT *\nFROM [dbo].[SC_Test]\nWHERE [ShopId] = @pw_ShopId\nGROUP BY [ShopId]\n", Sql(builder));
        Assert.Equal((short)2, Param(builder.GetQueryParameter(), "pw_ShopId"));
    }

    [Fact]
    public void SqlBuilder_WhereListBindsTheValuesOfTheModels()
    {
        TestRow[] rows = [new() { ShopId = 1 }, new() { ShopId = 2 }];
        var builder = _factory.GetSqlBuilder<TestRow>()
            .Select()
            .From("[dbo].[SC_Test]", noLock: false)
            .WhereList(x => x.ShopId, "IN", rows);

        Assert.Equal("SELECT *\nFROM [dbo].[SC_Test]\nWHERE [ShopId] IN @ShopId\n", Sql(builder));
        // WhereList gathers the ShopId of every row into one list parameter named after the column
        // with no prefix, which Dapper expands for IN; here that is 1 and 2.
        Assert.Equal(new short[] { 1, 2 }, (IEnumerable<short>)Param(builder.GetQueryParameter(), "ShopId")!);
    }

    [Fact]
    public void SqlBuilder_TwoBoundsOnOneColumnKeepBothValues()
    {
        var builder = _factory.GetSqlBuilder<TestRow>()
            .Select()
            .From("[dbo].[SC_Test]", noLock: false)
            .Where(x => x.ShopId, ">=", (short)2)
            .Where(x => x.ShopId, "<=", (short)5);

        // A second bound on the same column gets the suffix _2 instead of overwriting the first,
        // so both 2 and 5 stay bound.
        Assert.Equal("SELECT *\nFROM [dbo].[SC_Test]\nWHERE [ShopId] >= @pw_ShopId\nAND [ShopId] <= @pw_ShopId_2\n", Sql(builder));
        Assert.Equal((short)2, Param(builder.GetQueryParameter(), "pw_ShopId"));
        Assert.Equal((short)5, Param(builder.GetQueryParameter(), "pw_ShopId_2"));
    }

    [Fact]
    public void Insert_ListsMappedColumnsAndValues()
    {
        var guid = Guid.NewGuid();
        var builder = _factory.GetInsertBuilder<TestRow>().Insert(new TestRow { Guid = guid, ShopId = 4, Name = "n" });

        // Insert names its parameters pi_ plus the property name, so column Bez is fed from
        // @pi_Name.
        Assert.Equal("INSERT INTO [SC_Test] ([Guid], [ShopId], [Bez])\nVALUES (@pi_Guid, @pi_ShopId, @pi_Name)\n", Sql(builder));
        Assert.Equal(guid, Param(builder.GetQueryParameter(), "pi_Guid"));
        Assert.Equal("n", Param(builder.GetQueryParameter(), "pi_Name"));
    }

    [Fact]
    public void BulkInsert_RunsOnceForEachModel()
    {
        TestRow[] rows = [new() { ShopId = 1 }, new() { ShopId = 2 }];
        var builder = _factory.GetBulkInsertBuilder(rows).InsertAll();

        // The bulk insert binds plain property names and uses the rows array itself as its
        // parameter; InsertParameters does the same when given a table name.
        Assert.Equal("INSERT INTO [SC_Test] ([Guid], [ShopId], [Bez])\nVALUES (@Guid, @ShopId, @Name)\n", Sql(builder));
        Assert.Same(rows, builder.GetQueryParameter());
        Assert.Same(rows, new SqlQueryBuilder<TestRow>().InsertParameters("[SC_Test]", rows).GetQueryParameter());
    }

    [Fact]
    public void Update_SetsValuesAndFilters()
    {
        var guid = Guid.NewGuid();
        var builder = _factory.GetSqlBuilder<TestRow>()
            .UpdateParameters("[dbo].[SC_Test]", new Dictionary<string, object> { ["Bez"] = "x", ["ShopId"] = (short)5 })
            .Where(x => x.Guid, guid);

        // UpdateParameters writes the dictionary entries in their given order, the first after SET
        // and a tab and each later one on a new line led by a tab and a comma, binding each as pu_
        // plus its key; the WHERE uses pw_, so both can name the same column without clashing.
        Assert.Equal("UPDATE [dbo].[SC_Test]\nSET \t[Bez] = @pu_Bez\n\t,[ShopId] = @pu_ShopId\nWHERE [Guid] = @pw_Guid\n", Sql(builder));
        Assert.Equal("x", Param(builder.GetQueryParameter(), "pu_Bez"));
        Assert.Equal(guid, Param(builder.GetQueryParameter(), "pw_Guid"));
    }

    [Fact]
    public void Delete_FiltersByEachCondition()
    {
        var guid = Guid.NewGuid();
        var builder = _factory.GetDeleteBuilder<TestRow>()
            .Delete()
            .Where(x => x.ShopId, "=", (short)6)
            .Where(x => x.Guid, "=", guid);

        // The delete builder's Where uses the plain p prefix, like the select builder, and joins
        // each later condition with AND.
        Assert.Equal("DELETE FROM [SC_Test]\nWHERE [ShopId] = @pShopId\nAND [Guid] = @pGuid\n", Sql(builder));
        Assert.Equal((short)6, Param(builder.GetQueryParameter(), "pShopId"));
        Assert.Equal(guid, Param(builder.GetQueryParameter(), "pGuid"));
    }

    [Fact]
    public void BulkUpdate_SetsEachColumnFromItsProperty()
    {
        List<TestRow> rows = [new() { ShopId = 1 }, new() { ShopId = 2 }];
        var builder = _factory.GetBulkBuilder("[dbo].[SC_Test]", rows)
            .Update()
            .SetUpdateValues(x => x.ShopId)
            .SetUpdateValues(x => x.Name)
            .WhereList(x => x.Guid);

        // Each SetUpdateValues call adds a column bound to its property name, so Bez reads @Name,
        // and WhereList with no values filters on each row's own Guid, since the rows list is the
        // parameter.
        Assert.Equal("UPDATE [dbo].[SC_Test]\nSET [ShopId] = @ShopId\n, [Bez] = @Name\nWHERE [Guid] = @Guid\n", Sql(builder));
        Assert.Same(rows, builder.GetQueryParameter());
    }
}
