/*
 * Each cycle compares the base price units found in the ERP with those already configured and asks
 * UnitPriceMeasurementMappingDiscovery for proposals. It then inserts the missing ones. A proposal
 * maps an ERP value to a Shopify unit, and an empty unit marks a value that Shopify has no
 * equivalent for. Logging happens only when the insert reports added rows, and it splits the
 * proposals into resolved and placeholder entries.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Product;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

/// <summary>
/// Checks periodically whether the ERP uses base price units Shopify does not know, and
/// seeds them into <c>SC_Config_UnitPriceMeasurementMapping</c> if needed.
/// </summary>
public class UnitPriceMeasurementMappingScheduler : ChangeTrackingSchedulerBase
{
    /// <summary>
    /// Lazy, so the mapping context is created on the first cycle rather than when the scheduler is
    /// constructed.
    /// </summary>
    private readonly Lazy<IUnitPriceMeasurementMappingContext> _mappingContext;
    private readonly ILogger<UnitPriceMeasurementMappingScheduler> _logger;

    public UnitPriceMeasurementMappingScheduler(
        Lazy<IUnitPriceMeasurementMappingContext> mappingContext,
        ILogger<UnitPriceMeasurementMappingScheduler> logger,
        SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _mappingContext = mappingContext;
        _logger = logger;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromHours(6);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var context = _mappingContext.Value;

        var erpValues = await context.GetErpSourceValuesAsync();

        // With no ERP values there is nothing to compare, so the configured values are not loaded.
        if (erpValues.Count == 0)
        {
            return;
        }

        var configuredValues = await context.GetConfiguredSourceValuesAsync();
        var proposals = UnitPriceMeasurementMappingDiscovery.Propose(erpValues, configuredValues);

        if (proposals.Count == 0)
        {
            return;
        }

        // The reports below list every proposal, not just the rows counted in added. With three
        // proposals and two rows inserted, all three still appear.
        var added = await context.AddMissingMappingsAsync(proposals);

        if (added == 0)
        {
            return;
        }

        ReportResolved(proposals);
        ReportPlaceholders(proposals);
    }

    private void ReportResolved(System.Collections.Generic.IReadOnlyDictionary<string, string> proposals)
    {
        // Entries with a non-empty unit, logged sorted by key as 'source -> unit' pairs, for
        // example 'A -> B, C -> D'.
        var resolved = proposals.Where(x => x.Value.Length > 0).ToArray();

        if (resolved.Length == 0)
        {
            return;
        }

        _logger.LogInformation(
            "Added {Count} base price unit mapping(s) that Shopify knows verbatim: {Mappings}. The base price of the affected articles is transferred from now on.",
            resolved.Length,
            string.Join(", ", resolved.OrderBy(x => x.Key).Select(x => $"{x.Key} -> {x.Value}")));
    }

    private void ReportPlaceholders(System.Collections.Generic.IReadOnlyDictionary<string, string> proposals)
    {
        var placeholders = proposals.Where(x => x.Value.Length == 0).Select(x => x.Key).ToArray();

        if (placeholders.Length == 0)
        {
            return;
        }

        _logger.LogWarning(
            "Found {Count} base price unit(s) with no Shopify equivalent: {Values}. They were added to SC_Config_UnitPriceMeasurementMapping WITHOUT a unit, because deriving one would be a guess - assign it in the administration UI under 'Grundpreiseinheit (Shopify-Zuordnung)'. Until then the affected articles are transferred without a base price.",
            placeholders.Length,
            string.Join(", ", placeholders.Order()));
    }
}
