/*
 * Checks that registering the data-context services also sets up Dapper's column mapping. When a
 * DataTable is read into ProductVariant, ProductTitle comes from a Title column and Vendor from a
 * Hersteller column, while ProductId maps by its own name.
 */
using System.Data;
using Dapper;
using Microsoft.Extensions.DependencyInjection;
using VelnoMex.Shopify.Sage100Connect.Data.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

namespace VelnoMex.Shopify.Sage100Connect.Tests.DataContext;

public class DataContextServicesTests
{
    [Fact]
    public void AddDataContextServices_MapsColumnNamesOntoTheRowModels()
    {
        new ServiceCollection().AddDataContextServices();

        var table = new DataTable();
        table.Columns.Add("ProductId");
        table.Columns.Add("Title");
        table.Columns.Add("Hersteller");
        table.Rows.Add("gid://1", "Shirt", "Acme");

        var variant = table.CreateDataReader().Parse<ProductVariant>().Single();

        Assert.Equal(("gid://1", "Shirt", "Acme"), (variant.ProductId, variant.ProductTitle, variant.Vendor));
    }
}
