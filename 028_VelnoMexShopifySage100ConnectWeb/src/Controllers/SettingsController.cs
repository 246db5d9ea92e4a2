/*
 * Lists the settings rows grouped by their group and saves one value at a time. Loading asks the
 * settings context for all rows, then builds the items one after another. For each row that has a
 * source query, it resolves that query against the configured default Mandant to offer a selection
 * list. Any exception while loading, including one from a lookup, gives an empty page flagged as
 * database unreachable instead of an error. Saving takes shop id, id and the new value, turns the
 * write outcome into a status or error message and redirects back to the list.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;
using VelnoMex.Shopify.Sage100Connect.Web.Models.Settings;
using VelnoMex.Shopify.Sage100Connect.Web.Validation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Settings editor. Entries are grouped by the group of their row.
/// </summary>
public sealed class SettingsController : Controller
{
    /// <summary>
    /// Registry key of this page's descriptor; when no descriptor is registered under it, the page
    /// answers 404.
    /// </summary>
    private const string DescriptorKey = "settings";

    // The admin UI only updates existing settings values; it does not create rows.

    private readonly Lazy<IConfigSettingsAdminContext> _settingsContext;
    private readonly Lazy<IErpLookupContext> _lookupContext;
    private readonly IConfigTableDescriptorRegistry _registry;
    private readonly ConfigAdminUiOptions _options;
    private readonly ILogger<SettingsController> _logger;

    public SettingsController(
        Lazy<IConfigSettingsAdminContext> settingsContext,
        Lazy<IErpLookupContext> lookupContext,
        IConfigTableDescriptorRegistry registry,
        ConfigAdminUiOptions options,
        ILogger<SettingsController> logger)
    {
        _settingsContext = settingsContext;
        _lookupContext = lookupContext;
        _registry = registry;
        _options = options;
        _logger = logger;
    }

    [HttpGet("/settings")]
    public async Task<IActionResult> Index(CancellationToken cancellationToken)
    {
        var descriptor = _registry.Find(DescriptorKey);
        if (descriptor is null)
            return NotFound();

        try
        {
            // The lazy context is first resolved inside the try, so a failure to create it is
            // caught here as well.
            var rows = await _settingsContext.Value.GetSettingsAsync(cancellationToken);
            var items = new List<SettingsItemViewModel>(rows.Count);
            // Items are built in sequence, with one lookup call per row that has a source query.
            foreach (var row in rows)
                items.Add(await BuildItemAsync(row, cancellationToken));

            // GroupBy keeps groups in the order their first row appears, so the page follows the
            // row order the context returns.
            return View(new SettingsListViewModel
            {
                Descriptor = descriptor,
                Groups = items.GroupBy(item => item.Row.Group).ToArray(),
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Settings could not be loaded.");

            return View(new SettingsListViewModel
            {
                Descriptor = descriptor,
                Groups = Array.Empty<IGrouping<string, SettingsItemViewModel>>(),
                DatabaseReachable = false,
            });
        }
    }

    [HttpPost("/settings/save")]
    public async Task<IActionResult> Save(
       short shopId,
       int id,
       string value,
       CancellationToken cancellationToken)
    {
        // The value is passed as posted; whether it is accepted is decided by the context and
        // reported through the outcome.
        var outcome = await _settingsContext.Value.UpdateValueAsync(shopId, id, value, cancellationToken);
        if (outcome.Outcome == ConfigWriteOutcome.Success)
            TempData["StatusMessage"] = "Die Einstellung wurde gespeichert.";
        else
        {
            // Only SQL errors are logged, together with the raw error text.
            if (outcome.Outcome == ConfigWriteOutcome.SqlError)
            {
                _logger.LogWarning(
                 "Saving setting {ShopId}/{Id} failed: {Error}",
                 shopId,
                 id,
                 outcome.RawError);
            }

            // Every non-success outcome, not only SQL errors, gets a user-facing message from the
            // translator.
            TempData["ErrorMessage"] = SqlErrorTranslator.Describe(outcome);
        }

        // Redirecting after the post lets the TempData message show on the reloaded list and keeps
        // a browser refresh from sending the form again.
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// A setting renders as a select when its source query resolves; otherwise — and
    /// when no source query exists at all — the editor falls back to a free-text input.
    /// </summary>
    private async Task<SettingsItemViewModel> BuildItemAsync(
       ConfigSettingAdminRow row,
       CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(row.Source))
            return new SettingsItemViewModel { Row = row };

        var options = await _lookupContext.Value.GetSettingsSourceLookupAsync(
            row.Source,
            _options.DefaultMandant,
            cancellationToken);

        // A null result means the source query could not be used; the item is flagged so the view
        // can say why it shows a text box.
        if (options is null)
        {
            _logger.LogWarning(
                "Source query of setting '{Name}' (ShopId {ShopId}, Id {Id}) is not usable; falling back to free text.",
                row.Name,
                row.ShopId,
                row.Id);

            return new SettingsItemViewModel { Row = row, SourceUnavailable = true };
        }

        return new SettingsItemViewModel { Row = row, Options = options };
    }
}
