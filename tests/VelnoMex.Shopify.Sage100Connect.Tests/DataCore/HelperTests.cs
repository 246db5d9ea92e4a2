using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Tests.DataCore;

public class HelperTests
{
    [Fact]
    public void Services_ResolveWithTheConfiguredConnection()
    {
        using var provider = new ServiceCollection()
            .Configure<DatabaseConnectionConfiguration>(o => { o.Server = "localhost"; o.Database = "d"; o.User = "u"; o.Password = "p"; })
            .AddDataCoreSdkServices()
            .BuildServiceProvider();

        Assert.Contains("Initial Catalog=d", provider.GetRequiredService<IDatabaseContext>().DatabaseConnection.ConnectionString);
        Assert.Same(provider.GetRequiredService<IDatabaseContext>(), provider.GetRequiredService<ITableDefinitionManager>().Context);
        Assert.NotNull(provider.GetRequiredService<IQueryBuilderFactory>().GetSelectBuilder<HelperTests>());
        Assert.NotNull(provider.GetRequiredService<ISqlServerSafeMode>());
    }

    [Fact]
    public async Task TableLock_TimesOutWhileHeld_AndNeedsARegisteredTable()
    {
        var context = new DatabaseContext(Options.Create(new DatabaseConnectionConfiguration { Server = "localhost", Database = "d", User = "u", Password = "p" }));
        context.RegisterLock("SC_Test");
        var command = new SqlCommand("UPDATE [dbo].[SC_Test] SET [A] = 1");

        await StaticSqlHelper.EnterLockAsync(context, command);
        var timeout = await Assert.ThrowsAsync<Exception>(() => StaticSqlHelper.EnterLockAsync(context, command));
        Assert.Equal("Locking failed", timeout.Message);

        StaticSqlHelper.ExitLock(context, command);
        await StaticSqlHelper.EnterLockAsync(context, command);
        await Assert.ThrowsAsync<InvalidOperationException>(() => StaticSqlHelper.EnterLockAsync(context, new SqlCommand("SELECT 1 FROM [Other]")));
    }

    private static DataRow Row(params object[] values)
    {
        var table = new DataTable();
        foreach (var name in new[] { "S", "I", "G", "B", "Y", "E", "D" })
        {
            table.Columns.Add(name, typeof(object));
        }
        return table.Rows.Add(values);
    }

    [Fact]
    public void DataRow_DBNullGivesEmptyValues()
    {
        var row = Row(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

        Assert.Equal("", row.ToString("S"));
        Assert.Equal(0, row.ToInt32("I"));
        Assert.Null(row.ToNullableInt32("I"));
        Assert.Equal(Guid.Empty, row.ToGuid("G"));
        Assert.False(row.ToBoolean("B"));
        Assert.Null(row.ToByte("Y"));
        Assert.Equal(CrudOperationType.None, row.ToEnum<CrudOperationType>("E"));
        Assert.Equal(DBNull.Value, DBConversionHelper.ToString(null));
        Assert.Equal(DBNull.Value, DBConversionHelper.ToDateTime(null));
    }

    [Fact]
    public void DataRow_TypedValuesAreConverted()
    {
        var guid = Guid.NewGuid();
        var row = Row(" text ", (short)7, guid.ToString(), "true", (byte)9, "update", (int)CrudOperationType.Delete);

        Assert.Equal("text", row.ToString("S"));
        Assert.Equal(7, row.ToInt32("I"));
        Assert.Equal((short)7, row.ToInt16("I"));
        Assert.Equal(guid, row.ToGuid("G"));
        Assert.True(row.ToBoolean("B"));
        Assert.Equal((byte)9, row.ToByte("Y"));
        Assert.Equal(CrudOperationType.Update, row.ToEnum<CrudOperationType>("E"));
        Assert.Equal(CrudOperationType.Delete, row.ToEnum<CrudOperationType>("D"));
        Assert.Equal((short)3, DBConversionHelper.ToInt16(CrudOperationType.Delete));
        Assert.Equal(TimeSpan.FromMinutes(2), 120.ToTimeSpan());
    }

    [Fact]
    public void SqlString_QuotesAndJoinsClauses()
    {
        var builder = new System.Text.StringBuilder();
        builder.ClauseAnd("[A] = " + "O'Neil".ToSqlString()).ClauseAnd("[B] = " + SqlStringHelper.ToSqlString(null));

        Assert.Equal("[A] = N'O''Neil' AND [B] = NULL", builder.ToString());
        Assert.Equal("[A], [B]", new System.Text.StringBuilder().ClauseCommaSeparated("[A]").ClauseCommaSeparated("[B]").ToString());
    }
}
