/*
 * Serves the portal's transfer pages, which show synchronized models, order-status backlogs,
 * contributed queue states and recent jobs, and which turn operator posts into requests for the
 * connector to process later. Catalog, order-import, contributed and full-transfer posts first ask
 * the job queue whether a job of the same kind is still open, and only enqueue a ManualJobRequest
 * if none is. Model runs, record runs and order-status requeues go through the manual sync context
 * instead, and its ManualSyncOutcome is mapped to German feedback text. Most actions hand that
 * text through TempData across a redirect. The record form re-renders its view with the submitted
 * key values. Index and Status share BuildModelAsync, which falls back to an "unreachable
 * database" model when loading fails.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Web.Formatting;
using VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Lets an operator push a synchronized model through the ordinary change-tracking path on
/// demand, instead of waiting for (or back-filling) the automatic detection.
/// </summary>
public sealed class ManualSyncController : Controller
{
    /// <summary>
    /// How many of the newest queue jobs are loaded for the page model and for the full-transfer
    /// page; the open-job flags in BuildModelAsync inspect only these rows.
    /// </summary>
    private const int RecentJobCount = 10;

    /// <summary>
    /// Maps the posted operation value to the job kind stored in the queue and the confirmation
    /// shown afterwards. The case-insensitive comparer lets "Refresh" and "refresh" resolve to the
    /// same entry. Any value that is not a key is rejected before the queue is touched.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, CatalogJobDefinition> CatalogJobs =
        new Dictionary<string, CatalogJobDefinition>(StringComparer.OrdinalIgnoreCase)
        {
            ["provisioning"] = new(
                "CatalogProvisioning",
                "Die Übertragung der Märkte und Kataloge wurde eingeplant."),
            ["refresh"] = new(
                "CatalogRefresh",
                "Der Abgleich der Märkte und Kataloge aus Shopify wurde eingeplant."),
            ["assignments"] = new(
                "CatalogAssignmentPush",
                "Die Übertragung der Artikel-Zuordnungen wurde eingeplant."),
        };

    /// <summary>
    /// Both contexts are wrapped in Lazy, so neither is created until an action first reads Value.
    /// Early returns for invalid input therefore never construct them.
    /// </summary>
    private readonly Lazy<IManualSyncContext> _manualSyncContext;
    private readonly Lazy<IManualJobQueueContext> _jobQueue;
    private readonly IConnectorRuntimeState _runtimeState;
    /// <summary>
    /// Snapshots of the injected contributions, materialized once in the constructor so later
    /// lookups and loops iterate a fixed array.
    /// </summary>
    private readonly IManualJobPresentation[] _jobPresentations;
    private readonly IManualQueueStatus[] _queueStatuses;
    private readonly ILogger<ManualSyncController> _logger;

    /// <summary>
    /// Receives the two contexts lazily, the runtime state that supplies ConnectorState, the
    /// extension job presentations and queue-status publishers, and a logger.
    /// </summary>
    public ManualSyncController(
        Lazy<IManualSyncContext> manualSyncContext,
        Lazy<IManualJobQueueContext> jobQueue,
        IConnectorRuntimeState runtimeState,
        IEnumerable<IManualJobPresentation> jobPresentations,
        IEnumerable<IManualQueueStatus> queueStatuses,
        ILogger<ManualSyncController> logger)
    {
        _manualSyncContext = manualSyncContext;
        _jobQueue = jobQueue;
        _runtimeState = runtimeState;
        _jobPresentations = jobPresentations.ToArray();
        _queueStatuses = queueStatuses.ToArray();
        _logger = logger;
    }

    /// <summary>
    /// Catalog and assignment operations are not run by the portal itself; it appends one
    /// request to the job queue. A request that is already open is not queued a second time.
    /// </summary>
    [HttpPost("/transfer/catalog")]
    public async Task<IActionResult> EnqueueCatalogJob(string? operation, CancellationToken cancellationToken)
    {
        // The whitespace check runs first because TryGetValue on a Dictionary throws for a null
        // key. Blank values are also rejected as unknown.
        if (string.IsNullOrWhiteSpace(operation) || !CatalogJobs.TryGetValue(operation, out CatalogJobDefinition? definition))
        {
            TempData["ErrorMessage"] = "Unbekannter Katalog-Vorgang.";
            return RedirectToAction(nameof(Index));
        }

        try
        {
            // If a job of this kind is still open, the operator gets an error and nothing is
            // enqueued, so a second click does not add a duplicate request.
            if (await _jobQueue.Value.HasOpenJobAsync(definition.JobKind, cancellationToken))
            {
                TempData["ErrorMessage"] = "Dieser Vorgang ist bereits offen. Bitte dessen Ergebnis abwarten.";
                return RedirectToAction(nameof(Index));
            }

            // Catalog jobs are not bound to a shop, so ShopId is null. RequestedBy falls back to
            // "unbekannt" when the request has no authenticated name, and the same fallback is
            // used by every action here.
            await _jobQueue.Value.EnqueueAsync(
                new ManualJobRequest
                {
                    JobKind = definition.JobKind,
                    ShopId = null,
                    RequestedBy = User.Identity?.Name ?? "unbekannt",
                },
                cancellationToken);
            TempData["StatusMessage"] = definition.Confirmation;
        }
        catch (Exception exception)
        {
            // Any exception from the open-job check or the enqueue lands here, including a
            // cancellation, and is logged with the job kind. The operator sees only the generic
            // message, and the redirect below still runs.
            _logger.LogError(exception, "Queueing the manual catalog job '{JobKind}' failed.", definition.JobKind);
            TempData["ErrorMessage"] = "Der Vorgang konnte nicht eingeplant werden. Details stehen im Log.";
        }

        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Queues the order import. The connector runs it on its next pass; this action does not
    /// call Shopify directly.
    /// </summary>
    [HttpPost("/transfer/order-import")]
    public async Task<IActionResult> EnqueueOrderImport(short? shopId, CancellationToken cancellationToken)
    {
        try
        {
            // "OrderImport" is also the kind BuildModelAsync looks for to set HasOpenOrderImport.
            // The two strings must match, although that comparison ignores case.
            if (await _jobQueue.Value.HasOpenJobAsync("OrderImport", cancellationToken))
            {
                TempData["ErrorMessage"] = "Es ist bereits ein Bestellabruf offen. Bitte dessen Ergebnis abwarten.";
                return RedirectToAction(nameof(Index));
            }

            // The posted shopId is passed through unchanged. It is null when the form sends no
            // shop value.
            await _jobQueue.Value.EnqueueAsync(
                new ManualJobRequest
                {
                    JobKind = "OrderImport",
                    ShopId = shopId,
                    RequestedBy = User.Identity?.Name ?? "unbekannt",
                },
                cancellationToken);
            TempData["StatusMessage"] =
                "Der Bestellabruf wurde eingeplant und startet beim nächsten Durchlauf des Connectors.";
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Queueing the manual order import failed.");
            TempData["ErrorMessage"] = "Der Bestellabruf konnte nicht eingeplant werden. Details stehen im Log.";
        }

        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Queues a maintenance job contributed by an extension. The kinds are unknown at build
    /// time, so the controller only checks that the kind belongs to an installed job
    /// contribution and that no job of it is already open.
    /// </summary>
    [HttpPost("/transfer/job")]
    public async Task<IActionResult> EnqueueContributedJob(string? jobKind, CancellationToken cancellationToken)
    {
        // Matches the posted kind against the installed presentations, ignoring case. A null
        // jobKind matches nothing because string.Equals returns false for a null argument. The
        // presentation's own spelling of the kind is what gets stored.
        var presentation = _jobPresentations.FirstOrDefault(
            candidate => candidate.JobKind.Equals(jobKind, StringComparison.OrdinalIgnoreCase));
        if (presentation is null)
        {
            TempData["ErrorMessage"] = "Unbekannter Vorgang.";
            return RedirectToAction(nameof(Index));
        }

        try
        {
            if (await _jobQueue.Value.HasOpenJobAsync(presentation.JobKind, cancellationToken))
            {
                TempData["ErrorMessage"] = "Dieser Vorgang ist bereits offen. Bitte dessen Ergebnis abwarten.";
                return RedirectToAction(nameof(Index));
            }

            await _jobQueue.Value.EnqueueAsync(
                new ManualJobRequest
                {
                    JobKind = presentation.JobKind,
                    ShopId = null,
                    RequestedBy = User.Identity?.Name ?? "unbekannt",
                },
                cancellationToken);
            // The confirmation names the job by the presentation's Title rather than by its kind.
            TempData["StatusMessage"] =
                $"„{presentation.Title}“ wurde eingeplant und startet beim nächsten Durchlauf des Connectors.";
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Queueing the manual job '{JobKind}' failed.", presentation.JobKind);
            TempData["ErrorMessage"] = "Der Vorgang konnte nicht eingeplant werden. Details stehen im Log.";
        }

        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Manual synchronization of individual synchronized models.
    /// </summary>
    [HttpGet("/transfer")]
    public async Task<IActionResult> Index(CancellationToken cancellationToken)
    {
        // Index and Status build an identical model; Index renders the full view.
        ManualSyncPageViewModel model = await BuildModelAsync(cancellationToken);

        return View(model);
    }

    /// <summary>
    /// The page's status region, fetched on its own so the page can refresh it
    /// without touching a form that is being filled in.
    /// </summary>
    [HttpGet("/transfer/status")]
    public async Task<IActionResult> Status(CancellationToken cancellationToken)
    {
        ManualSyncPageViewModel model = await BuildModelAsync(cancellationToken);

        // Only the _Targets partial is rendered, so a poll replaces the status region and leaves
        // the rest of the page alone.
        return PartialView("_Targets", model);
    }

    /// <summary>
    /// An empty modelName is rejected before the context is created. Kind chooses between an
    /// ordinary run and a reset of the tracking window, and ReportOutcome words the confirmation
    /// accordingly.
    /// </summary>
    [HttpPost("/transfer/model")]
    public async Task<IActionResult> RunModel(string modelName, ManualRunKind kind, CancellationToken cancellationToken)
    {
        // A rejected request (a model that is already being processed or is in a state the
        // action does not cover) is ordinary user input and is reported as such. Only an
        // exception is treated as a failure of the application.

        if (string.IsNullOrWhiteSpace(modelName))
        {
            TempData["ErrorMessage"] = "Es wurde kein Modell übergeben.";
            return RedirectToAction(nameof(Index));
        }

        try
        {
            // The context decides whether the run is accepted. The returned result carries the
            // Outcome and, on failure, an ErrorMessage that is only logged.
            ManualSyncResult result = await _manualSyncContext.Value.RequestModelRunAsync(
                modelName,
                kind,
                User.Identity?.Name ?? "unbekannt",
                cancellationToken);

            ReportOutcome(modelName, kind, result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Manual run for model '{ModelName}' failed.", modelName);
            TempData["ErrorMessage"] = "Die Anforderung konnte nicht gespeichert werden. Details stehen im Log.";
        }

        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Turns a model-run result into TempData feedback. Scheduled is the only success and writes
    /// StatusMessage; the listed rejections write ErrorMessage without logging. Every other outcome
    /// falls to default, which also logs result.ErrorMessage.
    /// </summary>
    private void ReportOutcome(string modelName, ManualRunKind kind, ManualSyncResult result)
    {
        switch (result.Outcome)
        {
            case ManualSyncOutcome.Scheduled:
                // A reset uses its own confirmation, which warns that changes from the lost window
                // must be caught up. Every other Scheduled kind gets the plain scheduling text.
                TempData["StatusMessage"] = kind == ManualRunKind.ResetTrackingWindow
                    ? $"Das Change-Tracking-Fenster von »{modelName}« wurde zurückgesetzt. "
                        + "Die Erkennung läuft wieder; Änderungen aus dem verlorenen Fenster müssen nachgeholt werden."
                    : $"»{modelName}« wurde eingeplant und wird beim nächsten Durchlauf des Connectors verarbeitet.";

                break;

            case ManualSyncOutcome.AlreadyRunning:
                TempData["ErrorMessage"] =
                    $"»{modelName}« wird gerade verarbeitet. Bitte kurz abwarten.";
                break;

            case ManualSyncOutcome.UnknownModel:
                TempData["ErrorMessage"] =
                    $"Für »{modelName}« gibt es keinen Change-Tracking-Eintrag — es ist kein synchronisiertes Root-Modell.";
                break;

            case ManualSyncOutcome.NotApplicable:
                TempData["ErrorMessage"] =
                    $"»{modelName}« ist in einem Zustand, für den diese Aktion nicht vorgesehen ist. Bitte die Seite neu laden.";
                break;

            // Covers outcomes that have no case of their own here, for example RecordNotFound or
            // ViewMissing if the context ever returned them for a model run.
            default:
                _logger.LogError("Scheduling model '{ModelName}' failed: {Reason}", modelName, result.ErrorMessage);
                TempData["ErrorMessage"] = "Die Datenbank hat die Anforderung abgewiesen. Details stehen im Log.";
                break;
        }
    }

    /// <summary>
    /// Selection page for a full transfer or a preview of a data model, together with the
    /// most recent jobs.
    /// </summary>
    [HttpGet("/transfer/full-sync")]
    public async Task<IActionResult> Transfer(string? model, short shopId, CancellationToken cancellationToken)
    {
        // Models and shops are loaded first because the shop preselection depends on the shop
        // list.
        IReadOnlyList<ManualSyncModelKeyInfo> models = await _manualSyncContext.Value.GetKeyDefinitionsAsync(cancellationToken);
        IReadOnlyList<ManualSyncShopRow> shops = await _manualSyncContext.Value.GetShopsAsync(cancellationToken);

        // A shopId of 0, which is also what the short binds to when the query omits it, falls back
        // to the first shop, or to 0 if there are no shops. With shops [3, 5], a request without
        // shopId preselects 3, while shopId=5 keeps 5.
        ManualTransferFormViewModel selection = new()
        {
            Models = models,
            Shops = shops,
            SelectedModel = model,
            SelectedShopId = shopId == 0 ? shops.FirstOrDefault()?.ShopId ?? 0 : shopId,
        };

        // Between clicks the same page has to stay inside the selection, otherwise the
        // shop dropdown would jump back to the first shop after every poll.

        IReadOnlyList<ManualJobRow> jobs = await _jobQueue.Value.GetRecentAsync(RecentJobCount, cancellationToken);
        // Jobs is set after the initializer, so the recent-job list is loaded only after the
        // selection has been built.
        selection.Jobs = jobs;

        return View(selection);
    }

    /// <summary>
    /// Queues a full transfer or a preview as a background job.
    /// Only one job at a time of these kinds: a second operator gets the open job back as
    /// feedback instead of silently queueing a duplicate.
    /// </summary>
    [HttpPost("/transfer/full-sync")]
    public async Task<IActionResult> EnqueueTransfer(
        string modelName,
        short shopId,
        bool previewOnly,
        CancellationToken cancellationToken)
    {
        // An empty model sends the operator to Index, not back to the selection page.
        if (string.IsNullOrWhiteSpace(modelName))
        {
            TempData["ErrorMessage"] = "Bitte ein Modell wählen.";
            return RedirectToAction(nameof(Index));
        }

        // Preview and full transfer are separate kinds and are checked separately. An open preview
        // therefore does not block a full transfer, and an open full transfer does not block a
        // preview.
        string jobKind = previewOnly ? "TransferAllPreview" : "TransferAll";

        // The selection round trip is used for every possible outcome of the queueing attempt,
        // so model and shop stay selected.
        RedirectToActionResult backToSelection = RedirectToAction(
            nameof(Transfer),
            new { model = modelName, shopId });

        try
        {
            if (await _jobQueue.Value.HasOpenJobAsync(jobKind, cancellationToken))
            {
                TempData["ErrorMessage"] = "Es ist bereits ein Auftrag dieser Art offen. Bitte dessen Ergebnis abwarten.";
                return backToSelection;
            }

            // Unlike the other queued jobs, this request also carries the model name and the
            // selected shop.
            await _jobQueue.Value.EnqueueAsync(
                new ManualJobRequest
                {
                    JobKind = jobKind,
                    ModelName = modelName,
                    ShopId = shopId,
                    RequestedBy = User.Identity?.Name ?? "unbekannt",
                },
                cancellationToken);
            TempData["StatusMessage"] = previewOnly
                ? $"Die Vorschau für »{modelName}« läuft. Das Ergebnis erscheint hier von selbst."
                : $"Der Vollabgleich für »{modelName}« läuft. Das Ergebnis erscheint hier von selbst.";
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Queueing the full transfer for '{ModelName}' failed.", modelName);
            TempData["ErrorMessage"] = "Der Auftrag konnte nicht eingeplant werden. Details stehen im Log.";
        }

        return backToSelection;
    }

    /// <summary>
    /// Form for the manual transmission of individual data records.
    /// </summary>
    [HttpGet("/transfer/record")]
    public async Task<IActionResult> Record(string? model, short shopId, CancellationToken cancellationToken)
    {
        // The first display has no error and no submitted values, so BuildRecordFormAsync supplies
        // an empty dictionary.
        ManualRecordFormViewModel form = await BuildRecordFormAsync(model, shopId, null, cancellationToken);

        return View(form);
    }

    /// <summary>
    /// Manual transmission of one or a few data records.
    /// </summary>
    [HttpPost("/transfer/record")]
    public async Task<IActionResult> RunRecord(string? model, short shopId, CancellationToken cancellationToken)
    {
        // The model is matched case-insensitively against the stored key definitions. A null or
        // unknown model matches nothing and goes back to the form with an error.
        IReadOnlyList<ManualSyncModelKeyInfo> models = await _manualSyncContext.Value.GetKeyDefinitionsAsync(cancellationToken);
        ManualSyncModelKeyInfo? definition = models.FirstOrDefault(info => info.ModelName.Equals(model, StringComparison.OrdinalIgnoreCase));
        if (definition is null)
        {
            ManualRecordFormViewModel unknown = await BuildRecordFormAsync(model, shopId, "Für dieses Modell sind keine Schlüsselspalten hinterlegt.", cancellationToken);
            return View("Record", unknown);
        }

        // Keyed case-insensitively so the view and the missing-column check find values whatever
        // the column's casing.
        Dictionary<string, string> keyValues = new(StringComparer.OrdinalIgnoreCase);
        foreach (string column in definition.KeyColumns)
        {
            // Each key column is read from the form field "key_" plus the column name, then
            // trimmed. For a column OrderNo, a field key_OrderNo holding " 42 " becomes "42", and
            // an absent field yields an empty string.
            keyValues[column] = Request.Form["key_" + column].ToString().Trim();
        }

        // A value that was only whitespace is empty after trimming and counts as missing. Missing
        // columns are listed in definition order in the message.
        string[] missingColumns = definition.KeyColumns.Where(column => string.IsNullOrEmpty(keyValues[column])).ToArray();
        if (missingColumns.Length > 0)
        {
            ManualRecordFormViewModel invalid = await BuildRecordFormAsync(
                model,
                shopId,
                "Bitte alle Schlüsselfelder ausfüllen: " + string.Join(", ", missingColumns) + ".",
                cancellationToken,
                keyValues);
            return View("Record", invalid);
        }

        // The request uses the stored spelling of the model name rather than the posted one.
        ManualRecordRequest request = new()
        {
            ModelName = definition.ModelName,
            ShopId = shopId,
            KeyValues = keyValues,
        };

        // Submitted values are returned with the error, otherwise the operator would have to
        // retype every key field and shop selection.

        try
        {
            // A non-null message means the request was not scheduled. The form is shown again with
            // that text and the entered key values. A null message means success, which falls
            // through to the redirect.
            ManualSyncResult result = await _manualSyncContext.Value.RequestRecordRunAsync(request, cancellationToken);
            if (DescribeRecordOutcome(result, definition.ModelName) is { } message)
            {
                ManualRecordFormViewModel echo = await BuildRecordFormAsync(model, shopId, message, cancellationToken, keyValues);
                return View("Record", echo);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Manual record transfer for '{ModelName}' failed.", definition.ModelName);
            ManualRecordFormViewModel failure = await BuildRecordFormAsync(model, shopId, "Die Anforderung konnte nicht gespeichert werden. Details stehen im Log.", cancellationToken, keyValues);
            return View("Record", failure);
        }

        // Success ends on Index, where the StatusMessage set by DescribeRecordOutcome is shown.
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Returns null only for Scheduled, and in that case it writes StatusMessage to TempData as a
    /// side effect. Every other outcome returns the error text for the form, and unlisted outcomes
    /// are also logged with result.ErrorMessage.
    /// </summary>
    private string? DescribeRecordOutcome(ManualSyncResult result, string modelName)
    {
        switch (result.Outcome)
        {
            case ManualSyncOutcome.Scheduled:
                TempData["StatusMessage"] = $"Der Datensatz wurde für »{modelName}« eingereiht und wird beim nächsten Durchlauf übertragen.";
                return null;

            case ManualSyncOutcome.RecordNotFound:
                return "Dieser Datensatz wird von der Auswertung des Modells für den gewählten Shop nicht geliefert. Bitte Schlüsselwerte und Shop prüfen.";

            case ManualSyncOutcome.AlreadyQueued:
                return "Dieser Datensatz steht bereits in der Warteschlange.";

            case ManualSyncOutcome.ViewMissing:
                return "Die Auswertung für dieses Modell existiert in dieser Datenbank nicht.";

            case ManualSyncOutcome.UnknownModel:
                return "Für dieses Modell sind keine Schlüsselspalten hinterlegt.";

            default:
                _logger.LogError("Manual record transfer for '{ModelName}' failed: {Reason}", modelName, result.ErrorMessage);
                return "Die Datenbank hat die Anforderung abgewiesen. Details stehen im Log.";
        }
    }

    /// <summary>
    /// Reloads models and shops on every call, so the failure paths of RunRecord read the key
    /// definitions a second time. Shops become options with a display caption, and the shop
    /// preselection follows the same 0 rule as Transfer. A null submittedValues becomes an empty
    /// case-insensitive dictionary, so the view can look up values without null checks.
    /// </summary>
    private async Task<ManualRecordFormViewModel> BuildRecordFormAsync(string? model, short shopId, string? errorMessage, CancellationToken cancellationToken, IReadOnlyDictionary<string, string>? submittedValues = null)
    {
        IReadOnlyList<ManualSyncModelKeyInfo> models = await _manualSyncContext.Value.GetKeyDefinitionsAsync(cancellationToken);
        IReadOnlyList<ManualSyncShopRow> shops = await _manualSyncContext.Value.GetShopsAsync(cancellationToken);

        return new ManualRecordFormViewModel
        {
            Models = models,
            Shops = shops.Select(shop => new ManualRecordFormViewModel.ShopOption(
                shop.ShopId,
                ShopDisplayHelper.Caption(shop))).ToArray(),
            SelectedModel = model,
            SelectedShopId = shopId == 0 ? shops.FirstOrDefault()?.ShopId ?? 0 : shopId,
            ErrorMessage = errorMessage,
            SubmittedValues = submittedValues ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
        };
    }

    /// <summary>
    /// Re-queues the unconfirmed order status events of one kind so the connector transfers
    /// them again.
    /// </summary>
    [HttpPost("/transfer/order-status")]
    public async Task<IActionResult> RequeueOrderStatus(OrderStatusKind kind, CancellationToken cancellationToken)
    {
        try
        {
            // The context reports how many events it put back into the queue in AffectedRows.
            ManualSyncResult result = await _manualSyncContext.Value.RequeueOrderStatusAsync(kind, cancellationToken);
            ReportRequeueOutcome(kind, result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Re-queueing order status '{Kind}' failed.", kind);
            TempData["ErrorMessage"] = "Der Rückstand konnte nicht eingereiht werden. Details stehen im Log.";
        }

        return RedirectToAction(nameof(Index));
    }

    private void ReportRequeueOutcome(OrderStatusKind kind, ManualSyncResult result)
    {
        // The caption is computed once and reused in every message below.
        string caption = OrderStatusKindCaption(kind);

        switch (result.Outcome)
        {
            case ManualSyncOutcome.Scheduled:
                // With 3 rows and kind Return, the message reads "3 Rücksendungen wurden
                // eingereiht und werden vom Connector übertragen."
                TempData["StatusMessage"] =
                    $"{result.AffectedRows} {caption} wurden eingereiht und werden vom Connector übertragen.";
                break;

            // Having nothing open is reported as a status, not as an error.
            case ManualSyncOutcome.NothingToDo:
                TempData["StatusMessage"] = $"Es gab keine offenen {caption}.";
                break;

            case ManualSyncOutcome.ViewMissing:
                TempData["ErrorMessage"] =
                    $"Die Auswertung für {caption} ist in dieser Datenbank nicht vorhanden — die zugehörige Extension ist nicht installiert.";
                break;

            default:
                _logger.LogError("Re-queueing '{Kind}' failed: {Reason}", kind, result.ErrorMessage);
                TempData["ErrorMessage"] = "Die Datenbank hat die Anforderung abgewiesen. Details stehen im Log.";
                break;
        }
    }

    /// <summary>
    /// Plural German captions for the status kinds. Any value without its own arm falls back to the
    /// generic "Statusmeldungen".
    /// </summary>
    private static string OrderStatusKindCaption(OrderStatusKind kind)
        => kind switch
        {
            OrderStatusKind.Fulfillment => "Lieferungen",
            OrderStatusKind.Cancellation => "Stornierungen",
            OrderStatusKind.PartialCancellation => "Teilstornierungen",
            OrderStatusKind.Return => "Rücksendungen",
            OrderStatusKind.Credit => "Gutschriften",
            OrderStatusKind.Payment => "Zahlungen",
            _ => "Statusmeldungen",
        };

    /// <summary>
    /// Because this helper absorbs its own failure, the catch in BuildModelAsync never sees a
    /// backlog error, and DatabaseReachable stays true as long as the other loads succeed.
    /// </summary>
    private async Task<IReadOnlyList<OrderStatusBacklogRow>> LoadOrderStatusBacklogAsync(CancellationToken cancellationToken)
    {
        try
        {
            return await _manualSyncContext.Value.GetOrderStatusBacklogAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // The backlog section is only an aid: if counting it fails, the page must still load.
            _logger.LogWarning(exception, "The order status backlog could not be counted; the transfer page is shown without it.");
            return [];
        }
    }

    /// <summary>
    /// The queue status rows that installed contributions (queue-driven data models) publish.
    /// A contribution that fails to answer is skipped, so one broken publisher cannot take
    /// the whole page down with it.
    /// </summary>
    private async Task<IReadOnlyList<ManualQueueStatusRow>> LoadQueueStatusAsync(CancellationToken cancellationToken)
    {
        // Rows keep the order of the injected publishers. A publisher that returns null
        // contributes no row.
        List<ManualQueueStatusRow> rows = [];
        foreach (IManualQueueStatus queueStatus in _queueStatuses)
        {
            try
            {
                ManualQueueStatusRow? row = await queueStatus.GetStatusAsync(cancellationToken);
                if (row is not null)
                {
                    rows.Add(row);
                }
            }
            catch (Exception exception)
            {
                // The log names the publisher by its runtime type name so the failing contribution
                // can be identified.
                _logger.LogWarning(
                    exception,
                    "The queue status of {Contributor} could not be read; the transfer page is shown without that row.",
                    queueStatus.GetType().Name);
            }
        }

        return rows;
    }

    /// <summary>
    /// The loads run one after another. A failure in targets, shops or jobs ends in the catch,
    /// while backlog and queue-status failures are absorbed by their helpers. ConnectorState is
    /// read in both branches, so the page can show the connector state even without a database.
    /// </summary>
    private async Task<ManualSyncPageViewModel> BuildModelAsync(CancellationToken cancellationToken)
    {
        try
        {
            IReadOnlyList<ManualSyncTargetRow> rows = await _manualSyncContext.Value.GetTargetsAsync(cancellationToken);
            IReadOnlyList<OrderStatusBacklogRow> backlog = await LoadOrderStatusBacklogAsync(cancellationToken);
            IReadOnlyList<ManualQueueStatusRow> queueStatus = await LoadQueueStatusAsync(cancellationToken);
            IReadOnlyList<ManualSyncShopRow> shops = await _manualSyncContext.Value.GetShopsAsync(cancellationToken);
            IReadOnlyList<ManualJobRow> jobs = await _jobQueue.Value.GetRecentAsync(RecentJobCount, cancellationToken);

            // HasOpenOrderImport and each extension job's open flag use the same test: a matching
            // kind with ProcessingState 0 or 2. Only the jobs loaded above are inspected.
            return new ManualSyncPageViewModel
            {
                Targets = rows.Select(row => new ManualSyncTargetViewModel(row)).ToArray(),
                OrderStatusBacklog = backlog,
                QueueStatus = queueStatus,
                Shops = shops,
                Jobs = jobs,
                HasOpenOrderImport = jobs.Any(job =>
                    job.JobKind.Equals("OrderImport", StringComparison.OrdinalIgnoreCase)
                    && job.ProcessingState is 0 or 2),
                ExtensionJobs = _jobPresentations
                    .Select(presentation => new ManualJobPresentationViewModel(
                        presentation,
                        jobs.Any(job => job.JobKind.Equals(presentation.JobKind, StringComparison.OrdinalIgnoreCase)
                            && job.ProcessingState is 0 or 2)))
                    .ToArray(),
                DatabaseReachable = true,
                ConnectorState = _runtimeState.State,
            };
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Manual sync targets could not be loaded.");

            // The fallback model sets only reachability, connector state and the message. Its
            // lists are whatever ManualSyncPageViewModel initializes them to.
            return new ManualSyncPageViewModel
            {
                DatabaseReachable = false,
                ConnectorState = _runtimeState.State,
                ErrorMessage = "Die Datenbank ist derzeit nicht erreichbar.",
            };
        }
    }

    /// <summary>
    /// Holds a catalog operation's queued job kind and the confirmation shown once it has been
    /// queued.
    /// </summary>
    private sealed record CatalogJobDefinition(string JobKind, string Confirmation);
}
