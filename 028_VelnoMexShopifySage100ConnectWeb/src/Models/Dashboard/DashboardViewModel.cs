/*
 * Holds the dashboard's data: the connector runtime state, which must be set, and four summary row
 * lists that the totals below add up. Each list defaults to an empty array, so a list that is
 * never filled gives a zero total rather than a null reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Dashboard;

/// <summary>Parameters for the dashboard.</summary>
public sealed class DashboardViewModel
{
    public required IConnectorRuntimeState ConnectorState { get; init; }

    public IReadOnlyList<ChangeRequestSummaryRow> ChangeRequests { get; init; } =
        Array.Empty<ChangeRequestSummaryRow>();

    public IReadOnlyList<ProcessingErrorSummaryRow> ProcessingErrors { get; init; } =
        Array.Empty<ProcessingErrorSummaryRow>();

    public IReadOnlyList<ChangeTrackingStateRow> ChangeTracking { get; init; } =
        Array.Empty<ChangeTrackingStateRow>();

    public IReadOnlyList<PrimaryKeyTableCountRow> PrimaryKeyCounts { get; init; } =
        Array.Empty<PrimaryKeyTableCountRow>();

    /// <summary>False when DB work failed; list widgets will be empty.</summary>
    public bool DatabaseReachable { get; init; } = true;

    /// <summary>
    /// Adds the Count of every change request row: rows with counts 3 and 5 give 8.
    /// </summary>
    public int TotalOpenChangeRequests => ChangeRequests.Sum(row => row.Count);

    /// <summary>
    /// Adds processing error rows the same way; LINQ's int Sum throws OverflowException if the
    /// total passes int.MaxValue.
    /// </summary>
    public int TotalProcessingErrors => ProcessingErrors.Sum(row => row.Count);

    /// <summary>Combined backlog across all tracked operations, clamped at zero per operation.</summary>
    public long TotalBacklog => ChangeTracking.Sum(row => Math.Max(0L, row.Backlog));
}
