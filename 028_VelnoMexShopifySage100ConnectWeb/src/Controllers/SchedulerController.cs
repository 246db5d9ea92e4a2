/*
 * Lets an administrator view and change the run interval of each connector scheduler and a default
 * interval. The GET and the POST both build the same list model from the store's current set and
 * the injected schedulers. The POST reads each entry from the form field named by that item's
 * InputName and checks it against a range of 5 seconds to 1 day. The complete set is written back
 * only when the model reports no errors. The redirect then carries a status message whose wording
 * depends on whether the store applied the set without a restart.
 */
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Models.Scheduler;
using Microsoft.AspNetCore.Mvc;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

public sealed class SchedulerController : Controller
{
    // kleinstes möglich eingestelltes Intervall in den Schedulern = 5 Sekunden
    private static readonly TimeSpan MinimumInterval = TimeSpan.FromSeconds(5);

    // größtes möglich eingestelltes Intervall in den Schedulern = 1 Tag
    private static readonly TimeSpan MaximumInterval = TimeSpan.FromDays(1);

    private readonly SchedulerIntervalStore _store;
    private readonly IEnumerable<IChangeTrackingScheduler> _schedulers;

    public SchedulerController(
        SchedulerIntervalStore store,
        IEnumerable<IChangeTrackingScheduler> schedulers)
    {
        _store = store;
        _schedulers = schedulers;
    }

    [HttpGet("/intervals")]
    public IActionResult Index()
    {
        var current = _store.Read();
        return View(BuildModel(current));
    }

    [HttpPost("/intervals")]
    public IActionResult Save()
    {
        var current = _store.Read();
        var model = BuildModel(current);

        // Gültigkeits-Check 
        var toWrite = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in model.Intervals)
        {
            // Form field names come from the list builder, so the form and this loop match as long
            // as both use InputName.
            var raw = Request.Form[item.InputName].ToString();
            item.Value = raw; // echo the entry back for correction

            if (string.IsNullOrWhiteSpace(raw))
                continue; // omitted entry: remove pinning if it existed

            if (!TryParseInterval(raw, out var interval, out var error))
            {
                item.Error = error;
                continue;
            }

            // The written set holds only entries that are non-blank and valid.
            toWrite[item.Name] = interval;
        }

        var defaultRaw = Request.Form["defaultInterval"].ToString();
        model.DefaultInterval = defaultRaw;

        // Stays null when the field is blank, so no default interval is written.
        TimeSpan? defaultInterval = null;
        if (!string.IsNullOrWhiteSpace(defaultRaw))
        {
            if (!TryParseInterval(defaultRaw, out var parsed, out var defaultError))
                model.DefaultIntervalError = defaultError;
            else
                defaultInterval = parsed;
        }

        // Nothing is written while the model reports errors, so one bad entry leaves the stored
        // intervals unchanged and the page shows the echoed input for correction.
        if (model.HasErrors)
            return View("Index", model);

        var result = _store.Write(new SchedulerIntervalSet
        {
            DefaultInterval = defaultInterval,
            Intervals = toWrite,
        });

        if (!result.IsSuccess)
        {
            model.ErrorMessage = result.ErrorMessage;
            return View("Index", model);
        }

        // TempData survives the redirect below, so the message appears on the next GET of the
        // page.
        TempData["StatusMessage"] = result.AppliedWithoutRestart
              ? "Die Intervalle wurden gespeichert und gelten ab dem nächsten Durchlauf."
              : "Die Intervalle wurden gespeichert. Sie greifen nach einem Neustart des Connectors.";

        return RedirectToAction(nameof(Index));
    }

    private SchedulerIntervalListViewModel BuildModel(SchedulerIntervalSet current)
    {
        var model = new SchedulerIntervalListViewModel
        {
            Intervals = SchedulerIntervalListBuilder.Build(_schedulers, current),
        };

        model.DefaultInterval = current.DefaultInterval is { } d ? Format(d) : string.Empty;
        model.SettingsPath = _store.SettingsPath;
        model.CanWrite = _store.CanWrite;

        return model;
    }

    /// <summary>
    /// TimeSpan.TryParse reads "00:00:03" as 3 seconds, which fails as below 5 seconds. A bare "5"
    /// is read as 5 days and fails as above the maximum. "1.00:00:00" equals the maximum and
    /// passes, because only longer values are rejected.
    /// </summary>
    private static bool TryParseInterval(string raw, out TimeSpan interval, out string? error)
    {
        error = null;

        if (!TimeSpan.TryParse(raw.Trim(), out interval))
        {
            error = "Bitte im Format hh:mm:ss angeben, z. B. 00:05:00.";
            return false;
        }

        if (interval < MinimumInterval)
        {
            error = $"Das Intervall muss mindestens {Format(MinimumInterval)} betragen.";
            return false;
        }

        if (interval > MaximumInterval)
        {
            error = "Das Intervall darf höchstens 24 Stunden betragen.";
            return false;
        }

        return true;
    }

    private static string Format(TimeSpan interval) => SchedulerIntervalListBuilder.Format(interval);
}
