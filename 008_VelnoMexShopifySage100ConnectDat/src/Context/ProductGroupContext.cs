/*
 * Finds pending change requests whose article belongs to a product group, lists lead and member
 * article numbers, collects every article of one group, and copies shop product IDs into the
 * group's key table. ResolveArticleColumnAsync works out which Erp column of a request carries the
 * article number from the model's key definition. GetGroupMemberChangeRequestGuidsAsync and
 * RekeyToGroupAsync both depend on that column. RekeyToGroupAsync also uses BuildKeyAssignments to
 * write the group key into all ten Erp columns. Every query filters by shop.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Zugriff auf die Produktgruppen: Ermittlung der Anforderungen zu Gruppenmitgliedern, Übernahme der Shop-Produktschlüssel
/// in die Primärschlüssel der Gruppen und Neuschlüsselung von Anforderungen auf den Schlüssel der Gruppe.
/// </summary>
public class ProductGroupContext : DataContext, IProductGroupContext
{
    /// <summary>
    /// Die Schlüsselspalte der Artikelnummer.
    /// </summary>
    private const string ArticleKeyColumn = "artikelnummer";

    /// <summary>
    /// Der Modellname, unter dem Anforderungen ihrer Produktgruppe zugeordnet werden.
    /// </summary>
    private const string GroupModelName = "ProductGroup";

    /// <summary>
    /// Die Anzahl der <c>Erp1</c>..<c>Erp10</c>-Schlüsselspalten der Anforderungstabelle.
    /// </summary>
    private const int ErpKeyColumnCount = 10;

    /// <summary>
    /// Die Herkunft jeder möglichen Schlüsselspalte des Gruppenschlüssels. Die Reihenfolge des Gruppenschlüssels folgt der
    /// Schlüsseldefinition des Gruppenmodells.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> GroupKeySources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [ArticleKeyColumn] = "g.[Artikelnummer]",
        ["auspraegungid"] = "'0'",
        ["groupuid"] = "CAST(g.[GroupUId] AS varchar(900))",
        ["mandant"] = "CAST(g.[Mandant] AS varchar(900))",
    };

    public ProductGroupContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyCollection<Guid>> GetGroupMemberChangeRequestGuidsAsync(string modelName, ConnectivityProcessingState state)
    {
        // Without an article column in the model's key, no request can be tied to a group member,
        // so an empty list is returned and no query runs.
        var articleColumn = await this.ResolveArticleColumnAsync(modelName);
        if (articleColumn == null)
        {
            return Array.Empty<Guid>();
        }

        // Only the column expression is built into the SQL text, in the form cr.[ErpN] from an
        // integer position. Model name and state are passed as parameters. Both the request and
        // the member row must belong to the same shop.
        var query = $@"SELECT cr.[Guid]
FROM [dbo].[SC_ChangeRequests] cr WITH(NOLOCK)
INNER JOIN [dbo].[SC_Config_ProductGroupMember] gm WITH(NOLOCK)
    ON gm.[Artikelnummer] = {articleColumn}
    AND gm.[ShopId] = cr.[ShopId]
WHERE cr.[ModelName] = @modelName AND cr.[ProcessingState] = @state";

        // The state is cast to short to match the numeric ProcessingState column. A null result
        // becomes an empty array, so callers never receive null.
        return await this.GetResultsAsync<Guid>(query, new
        {
            modelName,
            state = (short)state,
        }) ?? Array.Empty<Guid>();
    }

    /// <inheritdoc/>
    public async Task<int> RekeyToGroupAsync(string modelName, ConnectivityProcessingState state)
    {
        // This is the same resolution as in GetGroupMemberChangeRequestGuidsAsync. A model whose
        // key lacks the article number has no requests to rewrite, so the method reports 0
        // affected rows.
        var articleColumn = await this.ResolveArticleColumnAsync(modelName);
        if (articleColumn == null)
        {
            return 0;
        }

        // The group key follows the primary key definition of the group model.
        var groupKeyColumns = (await this.PrimaryKeyManager.GetPrimaryKeyDefinitionAsync(GroupModelName))?.PrimaryKeyColumnsOfficeLine;
        // A missing or empty key definition for ProductGroup also leaves every request unchanged.
        if (groupKeyColumns == null || groupKeyColumns.Count == 0)
        {
            return 0;
        }

        // This runs before the UPDATE, so a group key column with no known source throws and
        // nothing is written.
        var keyAssignments = BuildKeyAssignments(groupKeyColumns);

        // A request is moved when its article is either the group's lead article or listed as a
        // member of that group, within the same shop. Group lines without a lead article never
        // match. ErpKeyColumns receives the group key names joined by semicolons, for example
        // "mandant;artikelnummer;auspraegungid".
        var query = $@"UPDATE cr
SET cr.[ModelName] = @groupModelName
  , cr.[ErpKeyColumns] = @groupKeyColumns
  , {string.Join("\n               , ", keyAssignments)}
FROM [dbo].[SC_ChangeRequests] cr
INNER JOIN [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
    ON g.[ShopId] = cr.[ShopId]
    AND g.[Artikelnummer] IS NOT NULL
    AND (
        g.[Artikelnummer] = {articleColumn}
        OR EXISTS (
            SELECT 1
            FROM [dbo].[SC_Config_ProductGroupMember] gm WITH(NOLOCK)
            WHERE gm.[GroupUId] = g.[GroupUId]
              AND gm.[Artikelnummer] = {articleColumn})
    )
WHERE cr.[ModelName] = @modelName AND cr.[ProcessingState] = @state";

        // The method returns the number of rows that ExecuteAsync reports as changed.
        return await this.ExecuteAsync(query, new
        {
            modelName,
            state = (short)state,
            groupModelName = GroupModelName,
            groupKeyColumns = string.Join(";", groupKeyColumns),
        });
    }

    /// <inheritdoc/>
    public async Task<IReadOnlySet<string>> GetMemberArticleNumbersAsync(short shopId)
    {
        // DISTINCT merges an article that appears in several groups of the same shop.
        var query = @"SELECT DISTINCT gm.[Artikelnummer]
FROM [dbo].[SC_Config_ProductGroupMember] gm WITH(NOLOCK)
WHERE gm.[ShopId] = @shopId";

        var results = await this.GetResultsAsync<string>(query, new { shopId });
        // The set compares without regard to case. A null result becomes an empty set.
        return results?.ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>();
    }

    /// <inheritdoc/>
    public async Task<IReadOnlySet<string>> GetLeadArticleNumbersAsync(short shopId)
    {
        // Lead lines without an article number are left out, so the set holds no null.
        var query = @"SELECT DISTINCT g.[Artikelnummer]
FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
WHERE g.[ShopId] = @shopId AND g.[Artikelnummer] IS NOT NULL";

        var results = await this.GetResultsAsync<string>(query, new { shopId });
        return results?.ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>();
    }

    /// <inheritdoc/>
    public async Task<int> AdoptShopProductKeysAsync(short shopId)
    {
        // Every group line with a shop product id and an article number is adopted as primary key of the group with
        // characteristic zero, unless such a key already exists.
        var query = @"INSERT INTO [dbo].[SC_PrimaryKeys_ProductGroup]
    ([Artikelnummer], [Mandant], [AuspraegungId], [GroupUId], [ShopifyId], [ShopId])
SELECT g.[Artikelnummer], g.[Mandant], 0, g.[GroupUId], g.[ShopifyProductId], g.[ShopId]
FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
WHERE g.[ShopId] = @shopId
  AND g.[ShopifyProductId] IS NOT NULL
  AND NULLIF(LTRIM(RTRIM(g.[Artikelnummer])), '') IS NOT NULL
  AND NOT EXISTS (
      SELECT 1
      FROM [dbo].[SC_PrimaryKeys_ProductGroup] pk WITH(NOLOCK)
      WHERE pk.[Artikelnummer] = g.[Artikelnummer]
        AND pk.[Mandant] = g.[Mandant]
        AND pk.[ShopId] = g.[ShopId]
        AND pk.[AuspraegungId] = 0)";

        // Blank or whitespace-only article numbers are skipped. The existence check compares
        // article, mandant, shop and a characteristic of 0, but not GroupUId. The return value is
        // the number of inserted rows.
        return await this.ExecuteAsync(query, new { shopId });
    }

    /// <inheritdoc/>
    public async Task<IReadOnlySet<string>> GetGroupArticleNumbersAsync(short shopId, string articleNumber)
    {
        // A null, empty or whitespace article belongs to no group. An empty case-insensitive set
        // is returned without querying.
        if (string.IsNullOrWhiteSpace(articleNumber))
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        // The group the article belongs to is the group it leads or on whose member list it appears; the members are then collected from both
        // sources of the group, the leading line and the member list that is kept besides it, and compared without regard to case.
        var query = @"WITH Gruppe AS (
    SELECT g.[GroupUId]
    FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
    WHERE g.[ShopId] = @shopId AND g.[Artikelnummer] = @articleNumber
    UNION
    SELECT gm.[GroupUId]
    FROM [dbo].[SC_Config_ProductGroupMember] gm WITH(NOLOCK)
    WHERE gm.[ShopId] = @shopId AND gm.[Artikelnummer] = @articleNumber
)
SELECT g.[Artikelnummer]
FROM [dbo].[SC_Config_ProductGroup] g WITH(NOLOCK)
INNER JOIN Gruppe ON Gruppe.[GroupUId] = g.[GroupUId]
WHERE g.[Artikelnummer] IS NOT NULL
UNION
SELECT gm.[Artikelnummer]
FROM [dbo].[SC_Config_ProductGroupMember] gm WITH(NOLOCK)
INNER JOIN Gruppe ON Gruppe.[GroupUId] = gm.[GroupUId]";

        // The SQL UNION removes duplicates only as the column collation defines them. The
        // case-insensitive set then folds variants such as "A-1" and "a-1" into one entry.
        var results = await this.GetResultsAsync<string>(query, new { shopId, articleNumber });
        // The fallback set uses the same comparer as the filled one, so lookups behave alike
        // either way.
        return results?.ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ermittelt die Erp-Spalte der Anforderung (<c>cr.[ErpN]</c> mit <c>N = Position + 1</c>), die die Artikelnummer trägt,
    /// wenn die Schlüsseldefinition des Modells die Artikelnummer enthält.
    /// </summary>
    /// <param name="modelName">Der Modellname.</param>
    private async Task<string?> ResolveArticleColumnAsync(string modelName)
    {
        // The key definition's column order decides the Erp position, so changing that order
        // changes which column is matched.
        var primaryKeyColumns = (await this.PrimaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName))?.PrimaryKeyColumnsOfficeLine;
        if (primaryKeyColumns == null || primaryKeyColumns.Count == 0)
        {
            return null;
        }

        // Pairing each column with its index keeps the position of the first column that equals
        // "artikelnummer", ignoring case.
        var articleKey = primaryKeyColumns
            .Select((column, index) => new { column, index })
            .FirstOrDefault(entry => entry.column.Equals(ArticleKeyColumn, StringComparison.OrdinalIgnoreCase));

        // Key columns [mandant, artikelnummer, auspraegungid] give index 1, which yields
        // "cr.[Erp2]". With no match the method returns null.
        return articleKey == null ? null : $"cr.[Erp{articleKey.index + 1}]";
    }

    /// <summary>
    /// Übersetzt die Schlüsselspalten des Gruppenschlüssels in die Zuweisungen, die eine Anforderung mit diesem Schlüssel erhält.
    /// Nicht belegte Erp-Spalten werden geleert; eine Schlüsselspalte ohne bekannte Quelle führt zu einer Ausnahme.
    /// </summary>
    private static string[] BuildKeyAssignments(IReadOnlyList<string> groupKeyColumns)
    {
        // The loop always yields exactly ten assignments, one per Erp column, whatever the length
        // of the group key.
        var assignments = new List<string>();
        for (var index = 0; index < ErpKeyColumnCount; index++)
        {
            var target = $"cr.[Erp{index + 1}]";
            if (index >= groupKeyColumns.Count)
            {
                // Erp columns beyond the group key are set to NULL so no leftover member key
                // values remain. With the key [mandant, artikelnummer, auspraegungid, groupuid],
                // Erp1 gets the cast Mandant, Erp2 gets g.[Artikelnummer], Erp3 gets '0', Erp4
                // gets the cast GroupUId, and Erp5 through Erp10 become NULL.
                assignments.Add(target + " = NULL");
                continue;
            }

            // The lookup ignores case through the dictionary's comparer, so "Mandant" and
            // "mandant" find the same source.
            if (!GroupKeySources.TryGetValue(groupKeyColumns[index], out var source))
            {
                throw new InvalidOperationException($"Der ERP-Schlüssel von '{GroupModelName}' führt die Spalte " +
                    $"'{groupKeyColumns[index]}', für die es keine Quelle gibt. Entweder die " +
                    "Schlüsseldefinition in SC_Config_PrimaryKeyDefinitions oder diese Zuordnung ist falsch - die Anforderungen der Gruppenmitglieder ließen sich sonst lautlos auf einen unvollständigen Schlüssel umschreiben.");
            }

            // The source is SQL text taken only from GroupKeySources, never from the key
            // definition itself.
            assignments.Add(target + " = " + source);
        }

        return assignments.ToArray();
    }
}
