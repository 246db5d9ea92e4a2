/*
 * Serves the pages for maintaining generic configuration tables: each action resolves a table
 * descriptor from the route key, builds a schema from it and reads or writes rows through a table
 * context that is created only on first use. The list page turns every row into formatted cells
 * plus a protected row token, and edit, delete and duplicate cleanup identify a row only through
 * that token. Create and edit forms are built column by column with lookup lists from the ERP
 * lookup context, and posted values are parsed against the same column descriptors. A table may
 * have a companion table: its row is inserted right after a new row, the new row is taken back out
 * if that insert fails, and companion rows are deleted along with their row.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;
using VelnoMex.Shopify.Sage100Connect.Web.Formatting;
using VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;
using VelnoMex.Shopify.Sage100Connect.Web.Rows;
using VelnoMex.Shopify.Sage100Connect.Web.Validation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Every action needs the policy, and all routes hang below the table key, so the key arrives as
/// the first parameter of each action and is resolved again by every action.
/// </summary>
[Authorize(Policy = "MarketManagement")]
[Route("tables/{key}")]
public sealed class ConfigTableController : Controller
{
    /// <summary>
    /// Column that carries the mandant. ResolveMandant reads the row's mandant from it, and
    /// ResolveCustomerCreateDefault fills it in on new rows.
    /// </summary>
    private const string MandantColumnName = "Mandant";
    /// <summary>
    /// Prefix of every form input name. ParseValues reads the posted values under it, and
    /// DependsOnInputName uses it so that a child field can name the input of its parent.
    /// </summary>
    private const string FieldNamePrefix = "f_";

    /// <summary>
    /// Source of table descriptors. It resolves the route key, the companion table and the caption
    /// of a lookup source table.
    /// </summary>
    private readonly IConfigTableDescriptorRegistry _registry;
    /// <summary>
    /// Lazy, so the database context is only created once an action actually reads or writes rows.
    /// A request that ends in NotFound never creates it.
    /// </summary>
    private readonly Lazy<IConfigTableContext> _configTableContext;
    /// <summary>
    /// Also lazy. It is only created when a form or the list needs a lookup, or when the dependent
    /// lookup endpoint is called.
    /// </summary>
    private readonly Lazy<IErpLookupContext> _lookupContext;
    /// <summary>
    /// Protects the row snapshot sent to the list page and unprotects the token that comes back.
    /// Unprotect is bound to the route key, and a null result is treated as an invalid link.
    /// </summary>
    private readonly IConfigRowTokenService _tokenService;
    /// <summary>
    /// Supplies DefaultMandant, the mandant used whenever no row value gives one.
    /// </summary>
    private readonly ConfigAdminUiOptions _options;
    private readonly ILogger<ConfigTableController> _logger;

    public ConfigTableController(
        IConfigTableDescriptorRegistry registry,
        Lazy<IConfigTableContext> configTableContext,
        Lazy<IErpLookupContext> lookupContext,
        IConfigRowTokenService tokenService,
        ConfigAdminUiOptions options,
        ILogger<ConfigTableController> logger)
    {
        _registry = registry;
        _configTableContext = configTableContext;
        _lookupContext = lookupContext;
        _tokenService = tokenService;
        _options = options;
        _logger = logger;
    }

    [HttpGet("")]
    public async Task<IActionResult> Index(string key, CancellationToken cancellationToken)
    {
        // Unknown keys, non-generic tables and tables the user may not see all come back as null
        // and end in the same 404.
        var descriptor = ResolveGeneric(key);
        if (descriptor == null)
        {
            return NotFound();
        }

        // The schema is derived from the descriptor on every request. No schema is kept between
        // calls.
        var schema = ConfigTableSchemaFactory.Create(descriptor);
        try
        {
            // Loading the rows and building the list model both sit inside the try, so any
            // exception from either one falls through to the empty page below.
            var rows = await _configTableContext.Value.GetRowsAsync(schema, cancellationToken);

            var viewModel = await BuildListModelAsync(descriptor, rows, cancellationToken);
            return View(viewModel);
        }
        catch (Exception exception)
        {
            // The table may not be provisioned in this database, or the database
            // may be unreachable. The page still has to render so the administrator
            // sees *why* instead of an error screen.
            _logger.LogWarning(
                exception,
                "Could not load rows for '{Table}'.",
                descriptor.TableName);

            // Headers are still built from the descriptor, so the page shows the table's structure
            // with no rows and DatabaseReachable set to false.
            return View(new ConfigTableListViewModel
            {
                Descriptor = descriptor,
                Headers = descriptor.Columns.Select(column => column.Caption).ToArray(),
                Rows = Array.Empty<ConfigTableRowViewModel>(),
                DatabaseReachable = false
            });
        }
    }

    [HttpGet("create")]
    public async Task<IActionResult> Create(string key, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        // A table without the Create capability answers exactly like an unknown table.
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Create))
        {
            return NotFound();
        }

        // An empty value map means every field starts blank, except where
        // ResolveCustomerCreateDefault supplies a default for customer-accessible tables.
        var fields = await BuildFieldsAsync(
            descriptor, new Dictionary<string, string>(), isCreate: true,
            mandant: _options.DefaultMandant, cancellationToken);
        return View(new ConfigTableEditViewModel
        {
            Descriptor = descriptor,
            Fields = fields,
            IsCreate = true
        });
    }

    [HttpPost("create")]
    public async Task<IActionResult> CreateConfirmed(string key, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Create))
        {
            return NotFound();
        }

        // Only identity and editable columns of the table itself are parsed, plus every companion
        // column. The combined list is the set of inputs the create form posts.
        var columns = descriptor.Columns.Where(column => column.IsIdentityPart || column.IsEditable)
            .Concat(descriptor.Companion?.Columns ?? Array.Empty<ConfigColumnDescriptor>())
            .ToArray();
        // Parsing never throws. Every column gets a FieldValue that holds the converted value, the
        // raw text and an error, and the flag is true if any single column failed.
        var (values, hasParseErrors) = ParseValues(columns);

        // The companion row is built from the submitted form and validated before
        // any write.
        var companionRow = descriptor.Companion?.BuildRow(
            values.ToDictionary(pair => pair.Key, pair => pair.Value.Value));
        // The companion check comes before the parse-error check. When the companion rejects the
        // input, only its message is shown and no per-field errors are attached.
        if (companionRow?.Error != null)
        {
            // ToStringMap feeds the raw posted text back in, so the user sees exactly what they
            // typed rather than a converted value.
            var fields = await BuildFieldsAsync(
                descriptor, ToStringMap(values), isCreate: true, _options.DefaultMandant, cancellationToken);
            var model = new ConfigTableEditViewModel
            {
                Descriptor = descriptor,
                Fields = fields,
                IsCreate = true,
                ErrorMessage = companionRow.Value.Error
            };
            return View("Create", model);
        }

        if (hasParseErrors)
        {
            var fields = await BuildFieldsAsync(
                descriptor, ToStringMap(values), isCreate: true, _options.DefaultMandant, cancellationToken);
            // ApplyErrors matches fields to parsed values by column name and copies each error
            // onto its field.
            ApplyErrors(fields, values);
            return View("Create", new ConfigTableEditViewModel
            {
                Descriptor = descriptor,
                Fields = fields,
                IsCreate = true
            });
        }

        var schema = ConfigTableSchemaFactory.Create(descriptor);
        // The parsed values also hold the companion columns. Only names that match one of the
        // table's own columns, ignoring case, go into the main insert.
        var ownValues = values
            .Where(pair => descriptor.Columns.Any(column =>
                column.ColumnName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase)))
            .ToDictionary(pair => pair.Key, pair => pair.Value.Value);
        var result = await _configTableContext.Value.InsertAsync(schema, ownValues, cancellationToken);

        // The companion is written right behind its row - but only once the row
        // itself is safe.
        if (result.Outcome == ConfigWriteOutcome.Success && companionRow?.Values != null)
        {
            // Runs only after a successful main insert. Its result replaces the main result, so a
            // companion failure reaches HandleWriteAsync as the outcome shown to the user.
            result = await WriteCompanionAsync(
                descriptor, schema, ownValues, companionRow.Value.Values, cancellationToken);
        }

        // The rebuild delegate is only invoked on failure. An empty map given to ResolveMandant
        // yields DefaultMandant, and MergeForEdit over an empty map simply returns the raw posted
        // values.
        return await HandleWriteAsync(
            descriptor, result, "angelegt", cancellationToken,
            () => BuildFieldsAsync(descriptor, MergeForEdit(new Dictionary<string, string>(), values),
                isCreate: true,
                mandant: ResolveMandant(new Dictionary<string, string>()), cancellationToken),
            isCreate: true);
    }

    /// <summary>
    /// Writes a companion and, when that fails, takes the row it belongs to back
    /// out.
    /// </summary>
    private async Task<ConfigWriteResult> WriteCompanionAsync(
        ConfigTableDescriptor descriptor,
        ConfigTableSchema schema,
        IReadOnlyDictionary<string, object?> ownValues,
        IReadOnlyDictionary<string, object?> companionValues,
        CancellationToken cancellationToken)
    {
        // This throws if the companion key is not registered. That exception is not caught in this
        // method.
        var companionSchema = ResolveCompanionSchema(descriptor.Companion!);
        // The companion values come from BuildRow, so they were already validated before the main
        // row was written.
        var companionResult = await _configTableContext.Value.InsertAsync(companionSchema, companionValues, cancellationToken);
        if (companionResult.Outcome == ConfigWriteOutcome.Success)
        {
            return companionResult;
        }

        _logger.LogWarning(
            "Companion row for '{Table}' could not be written: {Error}",
            companionSchema.TableName,
            companionResult.RawError);

        // The compensating delete uses the same values that were inserted as the values that
        // identify the row. If it also fails, the main row stays and only the error log records
        // it.
        var rollBack = await _configTableContext.Value.DeleteAsync(schema, ownValues, cancellationToken);
        if (rollBack.Outcome != ConfigWriteOutcome.Success)
        {
            _logger.LogError(
                "The row in '{Table}' could not be taken back after its companion failed: {Error}",
                descriptor.TableName,
                rollBack.RawError);
        }

        // The companion's failure is returned even when the rollback succeeded, so the form shows
        // why the create did not take effect.
        return companionResult;
    }

    /// <summary>
    /// Removes the companion rows of a deleted row and returns how many were removed.
    /// </summary>
    private async Task<int> DeleteCompanionsAsync(
        ConfigTableDescriptor descriptor,
        IReadOnlyDictionary<string, object?> deletedRow,
        CancellationToken cancellationToken)
    {
        if (descriptor.Companion == null)
        {
            return 0;
        }

        // BuildLookup maps companion columns to the deleted row's values. A null or empty lookup
        // means there is nothing to match, which also stops an empty filter from matching every
        // row.
        var lookup = descriptor.Companion.BuildLookup(deletedRow);
        if (lookup == null || lookup.Count == 0)
        {
            return 0;
        }

        var companionSchema = ResolveCompanionSchema(descriptor.Companion);

        // Matched case-insensitively and ignoring surrounding blanks.
        var matching = (await _configTableContext.Value.GetRowsAsync(companionSchema, cancellationToken))
            .Where(row => lookup.All(pair => Matches(row.Values.GetValueOrDefault(pair.Key), pair.Value)))
            .ToArray();

        var removed = 0;
        foreach (var row in matching)
        {
            // Each row is deleted with its full value set as read. A failure is logged and
            // skipped, and the loop carries on with the next row.
            var result = await _configTableContext.Value.DeleteAsync(companionSchema, row.Values, cancellationToken);
            if (result.Outcome == ConfigWriteOutcome.Success)
            {
                removed++;
            }
            else
            {
                _logger.LogWarning(
                    "The companion row in '{Table}' could not be removed: {Error}",
                    companionSchema.TableName,
                    result.RawError);
            }
        }

        return removed;
    }

    /// <summary>
    /// Both sides are compared as trimmed strings, ignoring case. For example, stored " abc " and
    /// expected "ABC" match, a null stored value matches only a null expected value, and the number
    /// 5 matches the string "5".
    /// </summary>
    private static bool Matches(object? stored, object? expected) =>
        string.Equals(stored?.ToString()?.Trim(), expected?.ToString()?.Trim(), StringComparison.OrdinalIgnoreCase);

    [HttpGet("lookup/{column}")]
    public async Task<IActionResult> DependentLookup(
        string key,
        string column,
        string? parent,
        CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null)
        {
            return NotFound();
        }

        // Every field the edit form renders may load/depend - including the companion's.
        var target = FormColumns(descriptor)
            .FirstOrDefault(candidate => candidate.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase));
        // Only a column that depends on a parent and has a lookup key is served here. Any other
        // column name, unknown ones included, returns 404.
        if (target?.DependsOnColumn == null || string.IsNullOrWhiteSpace(target.LookupKey))
        {
            return NotFound();
        }

        try
        {
            // The parent value comes from the query string as is and may be null. The mandant is
            // always DefaultMandant here, not the mandant of the edited row.
            var items = await _lookupContext.Value.GetDependentLookupAsync(
                target.LookupKey,
                parent,
                _options.DefaultMandant,
                cancellationToken);

            return Json(items);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Dependent lookup '{Lookup}' for '{Table}.{Column}' could not be loaded.",
                target.LookupKey,
                descriptor.TableName,
                target.ColumnName);
            // A failed lookup answers 503 instead of an empty list, so the caller can tell a
            // failure apart from a parent that has no children.
            return StatusCode(StatusCodes.Status503ServiceUnavailable);
        }
    }

    /// <summary>
    /// Every column of a maintainable table - its own plus, when there is one, the
    /// companion's. One list, because the parsing, the lookup loading,
    /// the link building and the persistence all have to treat them the same.
    /// </summary>
    private static IEnumerable<ConfigColumnDescriptor> FormColumns(ConfigTableDescriptor descriptor) =>
        descriptor.Columns.Concat(descriptor.Companion?.Columns
            ?? (IReadOnlyList<ConfigColumnDescriptor>)Array.Empty<ConfigColumnDescriptor>());

    private ConfigTableSchema ResolveCompanionSchema(ConfigCompanionDescriptor companion)
    {
        // The companion is resolved through the registry by its own key. The generic and access
        // checks in ResolveGeneric are not applied to it.
        var companionDescriptor = _registry.Find(companion.TableKey)
            ?? throw new InvalidOperationException(
                $"The companion table '{companion.TableKey}' is not registered.");
        return ConfigTableSchemaFactory.Create(companionDescriptor);
    }

    [HttpGet("edit")]
    public async Task<IActionResult> Edit(string key, string token, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Update))
        {
            return NotFound();
        }

        // The token must have been protected for this same key. A token from another table's list
        // does not unprotect here.
        var rowToken = _tokenService.Unprotect(token, key);
        if (rowToken == null)
        {
            TempData["ErrorMessage"] = "Der Bearbeitungslink ist ungültig oder abgelaufen.";
            return RedirectToAction(nameof(Index), new { key });
        }

        // The row's own Mandant value, when it parses as a short, drives the lookups. Otherwise
        // DefaultMandant is used.
        var mandant = ResolveMandant(rowToken.Values);
        var fields = await BuildFieldsAsync(descriptor, rowToken.Values, isCreate: false, mandant, cancellationToken);
        return View(new ConfigTableEditViewModel
        {
            Descriptor = descriptor,
            Fields = fields,
            IsCreate = false,
            RowToken = token
        });
    }

    [HttpPost("edit")]
    public async Task<IActionResult> EditConfirmed(string key, string token, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Update))
        {
            return NotFound();
        }

        var rowToken = _tokenService.Unprotect(token, key);
        if (rowToken == null)
        {
            TempData["ErrorMessage"] = "Der Bearbeitungslink ist ungültig oder abgelaufen.";
            return RedirectToAction(nameof(Index), new { key });
        }

        // Key columns are not posted: they identify the row and must stay fixed.
        var editableColumns = descriptor.Columns.Where(column => column.IsEditable).ToArray();
        // The parsed values hold only editable columns. The identity values stay as the token
        // carries them.
        var (values, hasParseErrors) = ParseValues(editableColumns);
        if (hasParseErrors)
        {
            var mandant = ResolveMandant(rowToken.Values);
            var fields = await BuildFieldsAsync(
                descriptor, MergeForEdit(rowToken.Values, values), isCreate: false, mandant, cancellationToken);
            ApplyErrors(fields, values);
            return View("Edit", new ConfigTableEditViewModel
            {
                Descriptor = descriptor,
                Fields = fields,
                IsCreate = false,
                RowToken = token
            });
        }

        var schema = ConfigTableSchemaFactory.Create(descriptor);
        // The token strings are converted back to typed values per column, giving the full row as
        // it was when the list was rendered.
        var expected = ReconstructExpected(descriptor, rowToken.Values);
        var newValues = values.ToDictionary(pair => pair.Key, pair => pair.Value.Value);

        // UpdateAsync gets both the full previous row and only the changed editable values. How
        // the row is matched is up to the context.
        var result = await _configTableContext.Value.UpdateAsync(schema, expected, newValues, cancellationToken);
        return await HandleWriteAsync(
            descriptor,
            result,
            "gespeichert",
            cancellationToken,
            () => BuildFieldsAsync(
                descriptor,
                MergeForEdit(rowToken.Values, values),
                isCreate: false,
                mandant: ResolveMandant(rowToken.Values),
                cancellationToken),
            isCreate: false,
            rowToken: token);
    }

    [HttpPost("delete")]
    public async Task<IActionResult> Delete(string key, string token, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Delete))
        {
            return NotFound();
        }

        var rowToken = _tokenService.Unprotect(token, key);
        if (rowToken == null)
        {
            TempData["ErrorMessage"] = "Der Löschlink ist ungültig oder abgelaufen.";
            return RedirectToAction(nameof(Index), new { key });
        }

        var schema = ConfigTableSchemaFactory.Create(descriptor);
        var expected = ReconstructExpected(descriptor, rowToken.Values);
        // The row is deleted by its full reconstructed snapshot, the same way as in the update
        // path.
        var result = await _configTableContext.Value.DeleteAsync(schema, expected, cancellationToken);

        if (result.Outcome == ConfigWriteOutcome.Success)
        {
            // Companions are only cleaned up after the main delete succeeds. The status message
            // reflects whether any companion row was removed.
            var cleaned = await DeleteCompanionsAsync(descriptor, expected, cancellationToken);
            TempData["StatusMessage"] = cleaned > 0
                ? "Der Datensatz wurde gelöscht, zusammen mit seiner Zuordnung in der Änderungserkennung."
                : "Der Datensatz wurde gelöscht.";
        }
        else
        {
            // SqlErrorTranslator turns the write result into the message for the user.
            TempData["ErrorMessage"] = SqlErrorTranslator.Describe(result);
        }

        return RedirectToAction(nameof(Index), new { key });
    }

    [HttpPost("cleanup-duplicates")]
    public async Task<IActionResult> CleanupDuplicates(string key, string token, CancellationToken cancellationToken)
    {
        var descriptor = ResolveGeneric(key);
        if (descriptor == null || !descriptor.Capabilities.HasFlag(ConfigTableCapabilities.Delete))
        {
            return NotFound();
        }

        var rowToken = _tokenService.Unprotect(token, key);
        if (rowToken == null)
        {
            TempData["ErrorMessage"] = "Der Link ist ungültig oder abgelaufen.";
            return RedirectToAction(nameof(Index), new { key });
        }

        var schema = ConfigTableSchemaFactory.Create(descriptor);
        var expected = ReconstructExpected(descriptor, rowToken.Values);
        // The context returns the number of rows removed. That number goes straight into the
        // status message, so 0 is reported too.
        var removed = await _configTableContext.Value.CleanupDuplicatesAsync(schema, expected, cancellationToken);
        TempData["StatusMessage"] = $"{removed} doppelte Zeile(n) wurden entfernt.";
        return RedirectToAction(nameof(Index), new { key });
    }

    // ---------------------------------------------------------------------
    // Building
    // ---------------------------------------------------------------------

    private ConfigTableDescriptor? ResolveGeneric(string key)
    {
        // Every action goes through this method, so the generic and visibility rules are enforced
        // in this one place.
        var descriptor = _registry.Find(key);
        if (descriptor == null || !descriptor.IsGeneric)
        {
            return null;
        }

        // Tables closed to customers are not merely hidden in the navigation - a
        // guessed URL must land on the same 404 as an unknown key, so the name of
        // an internal table never leaks.
        if (!descriptor.CustomerAccessible && !User.IsInRole("Admin"))
        {
            return null;
        }

        return descriptor;
    }

    private async Task<ConfigTableListViewModel> BuildListModelAsync(
        ConfigTableDescriptor descriptor,
        IReadOnlyList<ConfigRow> rows,
        CancellationToken cancellationToken)
    {
        // Lookups are loaded once per request with DefaultMandant, whatever mandant each row
        // holds.
        var labels = await LoadLookupLabelsAsync(descriptor, _options.DefaultMandant, cancellationToken);

        // Cells follow descriptor.Columns in order, the same order as the headers. A column
        // missing from a row's values formats as null.
        var viewModels = rows.Select(row => new ConfigTableRowViewModel
        {
            Cells = descriptor.Columns
                .Select(column => FormatCell(
                    column, row.Values.GetValueOrDefault(column.ColumnName), labels))
                .ToArray(),
            RowToken = _tokenService.Protect(BuildRowToken(descriptor, row)),
            DuplicateCount = row.DuplicateCount
        }).ToArray();

        return new ConfigTableListViewModel
        {
            Descriptor = descriptor,
            Headers = descriptor.Columns.Select(column => column.Caption).ToArray(),
            Rows = viewModels
        };
    }

    /// <summary>
    /// Loads every lookup the list could need once, so rendering does not run a
    /// query per row. Columns of a dependent pair are left out.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>> LoadLookupLabelsAsync(
        ConfigTableDescriptor descriptor,
        short mandant,
        CancellationToken cancellationToken)
    {
        // Each lookup key is loaded at most once, ignoring case, even when several columns share
        // it. Columns in a dependent pair have no labels, so FormatCell shows their raw value.
        var lookupKeys = descriptor.Columns
            .Where(column => !IsPartOfDependentPair(descriptor, column))
            .Select(column => column.LookupKey)
            .OfType<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        var labels = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var lookupKey in lookupKeys)
        {
            var loaded = await LoadLookupAsync(lookupKey, mandant, cancellationToken);
            // When two items share a value that differs only by case, the first label wins. For
            // example, items ("a", "X") and ("A", "Y") give "a" → "X". A failed load still adds an
            // entry, built from whatever Items the failed result holds.
            labels[lookupKey] = loaded.Items
                .GroupBy(item => item.Value, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Label, StringComparer.OrdinalIgnoreCase);
        }

        return labels;
    }

    private ConfigRowToken BuildRowToken(ConfigTableDescriptor descriptor, ConfigRow row)
    {
        // Every column, key or not, is written, and missing values go through ToTokenString as
        // null. ReconstructExpected later reads the same column names back.
        var values = new Dictionary<string, string>();
        foreach (var column in descriptor.Columns)
        {
            values[column.ColumnName] =
                ConfigValueConverter.ToTokenString(row.Values.GetValueOrDefault(column.ColumnName));
        }

        return new ConfigRowToken { Key = descriptor.Key, Values = values };
    }

    /// <summary>
    /// Field view model per column of the form. A column that cannot be edited and
    /// belongs to a dependent pair loads no lookup. When creating, the companion's
    /// columns follow in a section of their own.
    /// </summary>
    private async Task<IReadOnlyList<ConfigFieldViewModel>> BuildFieldsAsync(
        ConfigTableDescriptor descriptor,
        IReadOnlyDictionary<string, string> currentValues,
        bool isCreate,
        short mandant,
        CancellationToken cancellationToken)
    {
        var fields = new List<ConfigFieldViewModel>(descriptor.Columns.Count);
        foreach (var column in descriptor.Columns)
        {
            // On create, identity columns can be entered as well. On edit only editable columns
            // can be, because the key has to stay as it is.
            var canEdit = isCreate ? column.IsIdentityPart || column.IsEditable : column.IsEditable;
            // A read-only column in a dependent pair skips its lookup, so its display value stays
            // the raw value.
            var lookup = !canEdit && IsPartOfDependentPair(descriptor, column)
                ? null
                : await LoadColumnLookupAsync(column, currentValues, mandant, cancellationToken);
            var parent = ResolveParentColumn(descriptor, column);

            var value = currentValues.GetValueOrDefault(column.ColumnName);
            // Defaults apply only to customer-accessible tables on create, and only to blank
            // values, so anything the user typed is kept.
            if (isCreate && descriptor.CustomerAccessible && string.IsNullOrWhiteSpace(value))
            {
                value = ResolveCustomerCreateDefault(column, lookup?.Items, mandant) ?? value;
            }

            fields.Add(new ConfigFieldViewModel
            {
                Column = column,
                Value = value,
                DisplayValue = ResolveDisplayValue(value, lookup?.Items),
                LookupItems = canEdit ? lookup?.Items : null,
                LookupLoadFailed = lookup?.HasFailed ?? false,
                LookupSourceCaption = ResolveLookupSourceCaption(column),
                DependsOnInputName = parent == null ? null : FieldNamePrefix + parent.ColumnName,
                DependsOnCaption = parent?.Caption,
                LookupUrl = parent == null ? null : BuildLookupUrl(descriptor, column),
                CanEdit = canEdit
            });
        }

        // Companion fields appear only on create, because edit does not post or parse companion
        // columns.
        if (isCreate && descriptor.Companion != null)
        {
            var isFirst = true;
            foreach (var column in descriptor.Companion.Columns)
            {
                var lookup = await LoadColumnLookupAsync(column, currentValues, mandant, cancellationToken);
                var parent = ResolveParentColumn(descriptor, column);

                // Companion fields are always editable and get no display value or create default.
                // Their parent may be a column of the main table, since ResolveParentColumn
                // searches the whole form.
                fields.Add(new ConfigFieldViewModel
                {
                    Column = column,
                    Value = currentValues.GetValueOrDefault(column.ColumnName),
                    LookupItems = lookup?.Items,
                    LookupLoadFailed = lookup?.HasFailed ?? false,
                    LookupSourceCaption = ResolveLookupSourceCaption(column),
                    DependsOnInputName = parent == null ? null : FieldNamePrefix + parent.ColumnName,
                    DependsOnCaption = parent?.Caption,
                    LookupUrl = parent == null ? null : BuildLookupUrl(descriptor, column),
                    CanEdit = true,
                    SectionCaption = isFirst ? descriptor.Companion.SectionCaption : null,
                    SectionHelpText = isFirst ? descriptor.Companion.SectionHelpText : null
                });
                // Only the first companion field carries the section caption and help text, so the
                // view opens the section once.
                isFirst = false;
            }
        }

        return fields;
    }

    /// <summary>
    /// Display caption for a stored value: "value — label" when a matching lookup
    /// item exists, the raw value otherwise.
    /// </summary>
    private static string? ResolveDisplayValue(string? value, IReadOnlyList<LookupItem>? lookupItems)
    {
        // With no items or a blank value there is nothing to look up, and the value is returned
        // unchanged.
        if (lookupItems == null || string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        var label = lookupItems.FirstOrDefault(
            item => string.Equals(item.Value, value, StringComparison.OrdinalIgnoreCase))?.Label;

        return LookupLabelFormatter.Combine(value, label);
    }

    /// <summary>
    /// Value a new customer row starts out with: none for a nullable column, the
    /// mandant for the mandant column, and otherwise the only lookup item when
    /// exactly one exists.
    /// </summary>
    private static string? ResolveCustomerCreateDefault(
        ConfigColumnDescriptor column,
        IReadOnlyList<LookupItem>? lookupItems,
        short mandant)
    {
        if (column.IsNullable)
        {
            return null;
        }

        if (string.Equals(column.ColumnName, MandantColumnName, StringComparison.OrdinalIgnoreCase))
        {
            return mandant.ToString(CultureInfo.InvariantCulture);
        }

        // Only a list with exactly one item gives a default. Zero or two or more items leave the
        // field empty, while a non-nullable Mandant column with mandant 3 gets "3".
        return lookupItems is { Count: 1 } ? lookupItems[0].Value : null;
    }

    private async Task<LookupLoadResult?> LoadColumnLookupAsync(
        ConfigColumnDescriptor column,
        IReadOnlyDictionary<string, string?> currentValues,
        short mandant,
        CancellationToken cancellationToken)
    {
        if (column.LookupKey == null)
        {
            return null;
        }

        // A column without a parent uses the plain lookup. A dependent column needs the current
        // value of its parent.
        if (column.DependsOnColumn == null)
        {
            return await LoadLookupAsync(column.LookupKey, mandant, cancellationToken);
        }

        try
        {
            // The parent value is read from the values the form currently holds. When the parent
            // is blank or missing, null is passed and the context decides what that yields.
            var items = await _lookupContext.Value.GetDependentLookupAsync(
                column.LookupKey,
                currentValues.GetValueOrDefault(column.DependsOnColumn),
                mandant,
                cancellationToken);

            return LookupLoadResult.Loaded(items);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Lookup '{Lookup}' could not be loaded.", column.LookupKey);
            // Exceptions become a Failed result instead of being thrown, so the form still renders
            // and flags the field through LookupLoadFailed.
            return LookupLoadResult.Failed;
        }
    }

    /// <summary>
    /// A column that participates in a parent/child pair (either side). Pair
    /// members are rendered by their own control and excluded from the overview.
    /// </summary>
    private static bool IsPartOfDependentPair(ConfigTableDescriptor descriptor, ConfigColumnDescriptor column) =>
        column.DependsOnColumn != null
        || FormColumns(descriptor).Any(candidate =>
            candidate.DependsOnColumn != null
            && candidate.DependsOnColumn.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The column a child column depends on. Searched across the whole form,
    /// companion columns included.
    /// </summary>
    private static ConfigColumnDescriptor? ResolveParentColumn(
        ConfigTableDescriptor descriptor,
        ConfigColumnDescriptor column)
    {
        // Only a child column has a parent. A null parent turns off the dependency fields and the
        // lookup URL in BuildFieldsAsync.
        if (column.DependsOnColumn == null)
        {
            return null;
        }

        return FormColumns(descriptor)
            .FirstOrDefault(candidate =>
                candidate.ColumnName.Equals(column.DependsOnColumn, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Both parts are escaped, and the path matches this controller's route plus the lookup action,
    /// so the URL reaches DependentLookup.
    /// </summary>
    private static string BuildLookupUrl(ConfigTableDescriptor descriptor, ConfigColumnDescriptor column) =>
        $"/tables/{Uri.EscapeDataString(descriptor.Key)}/lookup/{Uri.EscapeDataString(column.ColumnName)}";

    private async Task<LookupLoadResult> LoadLookupAsync(
        string lookupKey,
        short mandant,
        CancellationToken cancellationToken)
    {
        try
        {
            // Any exception, including one from creating the lazy context, is turned into a Failed
            // result.
            var items = await _lookupContext.Value.GetLookupAsync(lookupKey, mandant, cancellationToken);
            return LookupLoadResult.Loaded(items);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Lookup '{Lookup}' could not be loaded.", lookupKey);
            return LookupLoadResult.Failed;
        }
    }

    private string? ResolveLookupSourceCaption(ConfigColumnDescriptor column)
    {
        if (string.IsNullOrWhiteSpace(column.LookupSourceTableKey))
        {
            return null;
        }

        // A key that is not registered gives no caption instead of an error.
        var sourceDescriptor = _registry.Find(column.LookupSourceTableKey);
        return sourceDescriptor?.Caption;
    }

    /// <summary>
    /// Parses the posted form back using the same settings as when the value was
    /// read, so round-tripping a value does not silently change it.
    /// </summary>
    private (Dictionary<string, FieldValue> Values, bool HasErrors) ParseValues(IEnumerable<ConfigColumnDescriptor> columns)
    {
        var values = new Dictionary<string, FieldValue>();
        var hasErrors = false;
        foreach (var column in columns)
        {
            // The input name is the prefix plus the column name, matching DependsOnInputName in
            // BuildFieldsAsync.
            var formKey = FieldNamePrefix + column.ColumnName;

            // A checkbox that came back unticked is left out of the form entirely.
            // Treating that as a parse error would make "off" unsaveable.
            var raw = column.Kind == ConfigColumnKind.Boolean
                ? Request.Form.ContainsKey(formKey) ? "true" : "false"
                : Request.Form[formKey].ToString();

            // The converter receives the raw text together with the column, so type and
            // nullability rules come from the descriptor.
            var parsed = ConfigValueConverter.TryParseInput(raw, column, out var value, out var error);
            // The raw text is kept next to the parsed value, so redisplay after an error shows the
            // input unchanged.
            values[column.ColumnName] = new FieldValue(value, raw, error);
            // Every column is still parsed after a failure, so all errors are collected at once.
            hasErrors |= !parsed;
        }

        return (values, hasErrors);
    }

    private static IReadOnlyDictionary<string, object?> ReconstructExpected(
        ConfigTableDescriptor descriptor,
        IReadOnlyDictionary<string, string> tokenValues)
    {
        // Keys ignore case here. This map is passed as the expected row and is also the input to
        // the companion lookup after a delete.
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var column in descriptor.Columns)
        {
            values[column.ColumnName] =
                ConfigValueConverter.FromTokenString(tokenValues.GetValueOrDefault(column.ColumnName), column);
        }

        return values;
    }

    private static Dictionary<string, string> ToStringMap(Dictionary<string, FieldValue> values) =>
        values.ToDictionary(pair => pair.Key, pair => pair.Value.Raw);

    private static Dictionary<string, string> MergeForEdit(
        IReadOnlyDictionary<string, string> tokenValues,
        Dictionary<string, FieldValue> edited)
    {
        // The copy starts from the token values, and later entries win. For example, token {A:"1",
        // B:"x"} with edited {B:"y"} gives {A:"1", B:"y"}.
        var merged = new Dictionary<string, string>(tokenValues);
        foreach (var (name, value) in edited)
        {
            merged[name] = value.Raw;
        }

        return merged;
    }

    private static void ApplyErrors(
        IReadOnlyList<ConfigFieldViewModel> fields,
        Dictionary<string, FieldValue> values)
    {
        foreach (var field in fields)
        {
            // Only fields with a parse error are touched. Fields that have no parsed value, such
            // as read-only columns on edit, are left as they are.
            if (values.TryGetValue(field.Column.ColumnName, out var parsed) && parsed.Error != null)
            {
                field.Error = parsed.Error;
            }
        }
    }

    private short ResolveMandant(IReadOnlyDictionary<string, string> values)
    {
        // If the value is missing or does not parse as a short, such as "abc" or "70000",
        // DefaultMandant is used instead.
        if (values.TryGetValue(MandantColumnName, out var raw)
            && short.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mandant))
        {
            return mandant;
        }

        return _options.DefaultMandant;
    }

    // ---------------------------------------------------------------------
    // Result handling
    // ---------------------------------------------------------------------

    private async Task<IActionResult> HandleWriteAsync(
        ConfigTableDescriptor descriptor,
        ConfigWriteResult result,
        string successVerb,
        CancellationToken cancellationToken,
        Func<Task<IReadOnlyList<ConfigFieldViewModel>>> rebuildFields,
        bool isCreate,
        string rowToken = "")
    {
        // On success the action redirects with a status message instead of rendering, so reloading
        // the page does not post the form again.
        if (result.Outcome == ConfigWriteOutcome.Success)
        {
            TempData["StatusMessage"] = $"Der Datensatz wurde {successVerb}.";
            return RedirectToAction(nameof(Index), new { key = descriptor.Key });
        }

        // Failed writes are shown to the person at the keyboard on the form;
        // only a plain write failure is logged as well.
        if (result.Outcome == ConfigWriteOutcome.SqlError)
        {
            // Only the SqlError outcome is logged. Other failure outcomes reach the user through
            // SqlErrorTranslator without a log entry.
            _logger.LogWarning(
                "Write to '{Table}' failed: {Error}",
                descriptor.TableName,
                result.RawError);
        }

        // Fields are rebuilt only here, so a successful write never loads lookups.
        var fields = await rebuildFields();
        var viewName = isCreate ? "Create" : "Edit";
        return View(viewName, new ConfigTableEditViewModel
        {
            Descriptor = descriptor,
            Fields = fields,
            IsCreate = isCreate,
            RowToken = rowToken,
            ErrorMessage = SqlErrorTranslator.Describe(result)
        });
    }

    private static string FormatCell(
        ConfigColumnDescriptor column,
        object? value,
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>? labels)
    {
        var text = FormatCell(value);
        // A null value keeps its placeholder and never gets a label. The lookup match below uses
        // the formatted text, which ignores case.
        if (column.LookupKey == null || value == null)
        {
            return text;
        }

        // "value — label" whenever the lookup knows a meaning, so a bare key never
        // appears without what it stands for.
        return labels != null
            && labels.TryGetValue(column.LookupKey, out var items)
            && items.TryGetValue(text, out var label)
            ? LookupLabelFormatter.Combine(text, label)
            : text;
    }

    /// <summary>
    /// The DateTime arm has to come before the IFormattable arm, because DateTime is also
    /// IFormattable and would otherwise be formatted without the short "g" pattern. Binary values
    /// show the placeholder instead of their content.
    /// </summary>
    private static string FormatCell(object? value) => value switch
    {
        null => "—",
        bool text => text ? "Ja" : "Nein",
        byte[] => "—",
        DateTime date => date.ToString("g", CultureInfo.CurrentCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString() ?? string.Empty
    };

    /// <summary>
    /// Value is the converted value passed to writes, Raw is the posted text used for redisplay,
    /// and Error is null when parsing succeeded.
    /// </summary>
    private sealed record FieldValue(object? Value, string Raw, string? Error);
}
