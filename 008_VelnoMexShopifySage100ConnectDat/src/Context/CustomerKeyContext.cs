/*
 * Links a Shopify customer ID to an ERP account number for one shop in the customer primary-keys
 * table. One SQL batch first repoints an existing link and then inserts a link where none exists.
 * The result reports whether either statement changed a row. The Mandant always comes from the
 * shop's row in SC_Config_Shops, so an unknown shopId writes nothing and yields false.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public sealed class CustomerKeyContext : DataProvider, ICustomerKeyContext
{
    public CustomerKeyContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<bool> TryRegisterAsync(
        short shopId,
        string shopifyCustomerId,
        string erpAccountNumber,
        CancellationToken cancellationToken)
    {
        // Blank IDs return false without touching the database, the same answer as "nothing
        // changed".
        if (string.IsNullOrWhiteSpace(shopifyCustomerId) ||
            string.IsNullOrWhiteSpace(erpAccountNumber))
        {
            return false;
        }

        // The table name comes from the same helper that the dashboard uses to list primary-keys
        // tables per model.
        var primaryKeysTableName = TableNames.SyncTables.GetPrimaryKeysTableName("Customer");

        // Replaces the stored account number of this shop's customer when it differs and the
        // stored one no longer belongs to an active customer account. Then inserts a row when
        // none exists yet for this (ShopifyId, Shopid, Mandant). No transaction.
        var sql = $"""
UPDATE k
SET k.[Kto] = @erpAccountNumber, k.[CreatedAt] = SYSDATETIME()
FROM [dbo].[{primaryKeysTableName}] k
INNER JOIN [dbo].[SC_Config_Shops] s
    ON s.[ShopId] = k.[Shopid] AND s.[Mandant] = k.[Mandant]
WHERE s.[ShopId] = @shopId
  AND k.[ShopifyId] = @shopifyCustomerId
  AND k.[Kto] <> @erpAccountNumber
  AND NOT EXISTS (
        SELECT 1
        FROM [dbo].[KHKKontokorrent] kk WITH (READUNCOMMITTED)
        WHERE kk.[Mandant] = k.[Mandant]
          AND kk.[Kto] = k.[Kto]
          AND kk.[Aktiv] = -1
          AND kk.[KtoArt] = 'D');

INSERT INTO [dbo].[{primaryKeysTableName}] ([ShopifyId], [Shopid], [Kto], [Mandant], [CreatedAt])
SELECT @shopifyCustomerId, CAST(s.[ShopId] AS SMALLINT), @erpAccountNumber,
       CAST(s.[Mandant] AS SMALLINT), SYSDATETIME()
FROM [dbo].[SC_Config_Shops] s
WHERE s.[ShopId] = @shopId
  AND NOT EXISTS (
        SELECT 1
        FROM [dbo].[{primaryKeysTableName}] k
        WHERE k.[ShopifyId] = @shopifyCustomerId
          AND k.[Shopid] = CAST(s.[ShopId] AS SMALLINT)
          AND k.[Mandant] = CAST(s.[Mandant] AS SMALLINT));
""";

        // The member names must match the @shopId, @shopifyCustomerId and @erpAccountNumber
        // placeholders in the batch.
        var parameters = new
        {
            shopId,
            shopifyCustomerId,
            erpAccountNumber,
        };

        var rowsAffected = await ExecuteAsync(sql, parameters);
        // For example, a stored Kto that differs but is still an active 'D' account blocks the
        // update, and the existing row blocks the insert, so the count is 0 and the result is
        // false.
        return rowsAffected > 0;
    }
}
