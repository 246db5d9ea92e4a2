/*
 * Builds the object-operation list by first wrapping each row of a database query and then adding
 * operations that each injected change-tracking table provider declares in code. Database rows
 * take precedence: a declared operation is added only when no operation already in the list has
 * the same model name, ignoring case, and the same method type. The merged list is returned as an
 * array on each call, with no caching.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

/// <summary>
/// Reads <c>ObjectOperations</c> rows (one per Sage ODBC model a provider calls) and merges
/// the <see cref="IChangeTrackingTableProvider.ObjectOperations"/> declared by every bundled
/// <c>IChangeTrackingTableProvider</c> implementation.
/// </summary>
public class ObjectOperationsContext : IObjectOperationsContext
{
    private readonly IDatabaseContext _databaseContext;
    private readonly IEnumerable<IChangeTrackingTableProvider> _changeTrackingTableProviders;

    public ObjectOperationsContext(IDatabaseContext databaseContext,
        IEnumerable<IChangeTrackingTableProvider> changeTrackingTableProviders)
    {
        _databaseContext = databaseContext;
        // The provider sequence is kept as given and enumerated afresh on every
        // GetObjectOperationsAsync call.
        _changeTrackingTableProviders = changeTrackingTableProviders;
    }

    public async Task<IObjectOperation[]> GetObjectOperationsAsync()
    {
        var commandText = ObjectOperationsCommandBuilder.GetObjectOperationList();

        var table = await _databaseContext.GetDataTableAsync(commandText, false);

        var operations = new List<IObjectOperation>();

        foreach (DataRow row in table.Rows)
        {
            operations.Add(new Model.ObjectOperation(row));
        }

        // This must run after all rows are loaded, because the duplicate check only sees
        // operations already in the list.
        AppendCodeDeclaredOperations(operations);

        return operations.ToArray();
    }

    /// <summary>
    /// Declared operations only fill the gap when no seeded row claims the same model+method.
    /// </summary>
    private void AppendCodeDeclaredOperations(List<IObjectOperation> operations)
    {
        foreach (var provider in _changeTrackingTableProviders)
        {
            foreach (var spec in provider.ObjectOperations)
            {
                // The scan covers everything added so far, including earlier providers'
                // declarations, so when two providers declare the same model and method the one
                // enumerated first wins; a row for "Customer" also blocks a declared "customer"
                // with the same method type.
                if (operations.Any(x =>
                        x.ModelName.Equals(spec.ModelName, StringComparison.OrdinalIgnoreCase)
                        && x.MethodType == spec.MethodType))
                {
                    continue;
                }

                operations.Add(new Model.ObjectOperation(spec));
            }
        }
    }
}
