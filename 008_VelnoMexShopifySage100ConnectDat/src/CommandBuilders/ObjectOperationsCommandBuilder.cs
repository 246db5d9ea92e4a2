using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Represents the class <c>ObjectOperationsCommandBuilder</c> that implements the Command Builder pattern for SQL
///     Commands.
/// </summary>
public class ObjectOperationsCommandBuilder
{
    /// <summary>
    ///     Defines the SQL command <c>getObjectOperations</c> that instructs the Database to return all object
    ///     operations that are not obsolete.
    /// </summary>
    private const string GetObjectOperationListCommand =
        "SELECT * FROM [dbo].[SC_Config_ObjectOperations] WITH(READUNCOMMITTED) WHERE [IsObsolete] = 0";

    /// <summary>
    ///     Returns the command text that reads the list of <c>ObjectOperation</c> used to create
    ///     <c>ObjectOperations</c>
    /// </summary>
    public static string GetObjectOperationList()
    {
        return GetObjectOperationListCommand;
    }
}
