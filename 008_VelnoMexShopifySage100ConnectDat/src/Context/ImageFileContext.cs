/*
 * Runs the ERP stored procedure that processes image files and finds the image collection entries
 * that belong to one article. ProcessImageChangesAsync only starts that procedure.
 * GetProductRelevantImageFilesAsync passes a callback that builds a query, together with the name
 * "ImageFile", to the base class, which returns the matching primary keys.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// The data context for syncing ImageFile entities.
/// </summary>
/// <param name="primaryKeyManager">The primary key manager</param>
/// <param name="databaseContext">The database context</param>
/// <param name="queryBuilderFactory">The query builder factory</param>
public class ImageFileContext(IDatabaseContext databaseContext,
    Data.Context.Sdk.Contracts.Database.IPrimaryKeyManager primaryKeyManager,
    IQueryBuilderFactory queryBuilderFactory) : DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), Data.Context.Sdk.Contracts.Context.IImageFileContext
{
    /// <inheritdoc cref="IImageFileContext" />
    public async Task ProcessImageChangesAsync()
    {
        var sql = "[dbo].[SC_spProcessImageFiles]";

        // No parameters are passed, and the call gets a two-minute timeout.
        await base.ExecuteProcedureAsync(sql, new Dictionary<string, object>(), TimeSpan.FromMinutes(2));
    }

    /// <inheritdoc cref="IImageFileContext" />
    public async Task<ErpPrimaryKey[]> GetProductRelevantImageFilesAsync(ErpPrimaryKey erpPrimaryKey)
    {
        return await base.GetErpPrimaryKeyAsync(def =>
        {
            var queryBuilder = base.QueryBuilderFactory.GetSqlBuilder();

            // Reads the article number and Mandant through the key's dictionary form; a key
            // without either entry makes the indexer throw. SelectDistinct returns each key once
            // even when several collection rows match.
            queryBuilder.SelectDistinct(def.PrimaryKeyColumnsOfficeLine.ToArray())
                .From("[dbo].[KHKSammelmappen]", true)
                .WhereParameter("Schluessel", "=", "ArtikelNummer", ((SortedDictionary<string, object>)erpPrimaryKey)["Artikelnummer"])
                .WhereParameter("Mandant", "=", "Mandant", ((SortedDictionary<string, object>)erpPrimaryKey)["Mandant"]);
            return queryBuilder;
        },
        "ImageFile");
    }
}
