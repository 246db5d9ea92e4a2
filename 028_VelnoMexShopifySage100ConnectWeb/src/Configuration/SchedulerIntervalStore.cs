using System.Text.Json;
using System.Text.Json.Nodes;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Hosting;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// Reads and writes the scheduler intervals in <c>appsettings.json</c>, under
/// the <c>Schedulers</c> section.
///
/// <para>The value is deliberately flat: <c>DefaultInterval</c> next to
/// <c>Intervals</c>, with <c>Intervals</c> mapping scheduler name to an
/// interval string such as <c>"00:05:00"</c>. A structured entry with
/// value/unit would have called for unit conversion and its own validation;
/// the run interval does not - one field, one .NET time span, valid or invalid.</para>
///
/// <para>Only the <c>Schedulers</c> subtree is ever touched. All other content
/// of the file is re-saved structurally unchanged by the <c>JsonNode</c>
/// round-trip.</para>
/// </summary>
public sealed class SchedulerIntervalStore
{
    private const string FileName = "appsettings.json";

    private const string DefaultIntervalProperty = nameof(SchedulerOptions.DefaultInterval);
    private const string IntervalsProperty = nameof(SchedulerOptions.Intervals);
    private const string DisabledProperty = nameof(SchedulerOptions.Disabled);

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    // Comments and trailing commas are tolerated, so a hand-edited settings
    // file can still be read and rewritten.
    private static readonly JsonDocumentOptions ReadOptions = new()
    {
        CommentHandling     = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    // Serializes the appsettings.json writes: an unguarded read-modify-write
    // would silently lose one of two concurrent changes.
    private static readonly Lock WriteGate = new();

    private readonly IHostEnvironment _environment;
    private readonly SchedulerOptions? _liveOptions;
    private readonly ILogger<SchedulerIntervalStore> _logger;

    public SchedulerIntervalStore(
        IHostEnvironment environment,
        ILogger<SchedulerIntervalStore> logger,
        SchedulerOptions? liveOptions = null)
    {
        _environment = environment;
        _logger = logger;
        _liveOptions = liveOptions;
    }

    public string? SettingsPath => ResolveSettingsPath();

    /// <summary>Whether the settings file exists and can be opened for writing.</summary>
    public bool CanWrite
    {
        get
        {
            string? path = ResolveSettingsPath();

            if (path is null)
                return false;

            try
            {
                using FileStream stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public SchedulerIntervalSet Read()
    {
        string? path = ResolveSettingsPath();

        if (path is null)
            return new SchedulerIntervalSet();

        try
        {
            string json = File.ReadAllText(path);

            JsonObject? schedulers = JsonNode.Parse(json, documentOptions: ReadOptions)?.AsObject()["Schedulers"]?.AsObject();

            if (schedulers is null)
                return new SchedulerIntervalSet();

            Dictionary<string, TimeSpan> intervals = new(StringComparer.OrdinalIgnoreCase);

            if (schedulers[IntervalsProperty] is JsonObject intervalsObject)
            {
                foreach ((string name, JsonNode? value) in intervalsObject)
                {
                    if (value is JsonValue intervalValue
                        && intervalValue.TryGetValue(out string? intervalText)
                        && TimeSpan.TryParse(intervalText, out TimeSpan interval))
                        intervals[name] = interval;
                }
            }

            TimeSpan? defaultInterval = schedulers[DefaultIntervalProperty] is JsonValue defaultValue
                && defaultValue.TryGetValue(out string? defaultText)
                && TimeSpan.TryParse(defaultText, out TimeSpan fallback)
                ? fallback
                : null;

            HashSet<string> disabled = new(StringComparer.OrdinalIgnoreCase);

            if (schedulers[DisabledProperty] is JsonArray disabledArray)
            {
                foreach (JsonNode? entry in disabledArray)
                {
                    string? name = entry is JsonValue entryValue && entryValue.TryGetValue(out string? entryText) ? entryText : null;

                    if (!string.IsNullOrWhiteSpace(name))
                        disabled.Add(name.Trim());
                }
            }

            return new SchedulerIntervalSet
            {
                DefaultInterval = defaultInterval,
                Intervals = intervals,
                Disabled = disabled,
            };
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not read the scheduler intervals from '{Path}'.", path);

            return new SchedulerIntervalSet();
        }
    }

    public SchedulerIntervalWriteResult Write(SchedulerIntervalSet intervals)
    {
        string? path = ResolveSettingsPath();

        if (path is null)
            return SchedulerIntervalWriteResult.Failed(
                "Die Datei appsettings.json wurde nicht gefunden. Die Einstellung kann nicht gespeichert werden.");

        lock (WriteGate)
        {
            try
            {
                WriteFile(path, intervals);
            }
            catch (UnauthorizedAccessException exception)
            {
                _logger.LogError(exception, "No permission to write '{Path}'.", path);

                return SchedulerIntervalWriteResult.Failed(
                    "Keine Schreibberechtigung für appsettings.json. Bitte die Datei-Rechte des Dienstkontos prüfen.");
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Could not write '{Path}'.", path);

                return SchedulerIntervalWriteResult.Failed(
                    "Die Einstellung konnte nicht gespeichert werden. Details siehe Anwendungsprotokoll.");
            }
        }

        bool appliedWithoutRestart = ApplyToRunningSchedulers(intervals);

        return SchedulerIntervalWriteResult.Succeeded(path, appliedWithoutRestart);
    }

    // Everything outside the Schedulers subtree is carried through untouched.
    // The Intervals object is rebuilt from the new set rather than patched,
    // so a removed override actually disappears from the file.
    private void WriteFile(string path, SchedulerIntervalSet intervals)
    {
        string json = File.ReadAllText(path);

        JsonObject root = JsonNode.Parse(json, documentOptions: ReadOptions)?.AsObject()
            ?? throw new InvalidOperationException($"'{path}' does not contain a JSON object.");

        JsonObject? schedulers = root["Schedulers"]?.AsObject();

        if (schedulers is null)
        {
            schedulers = [];
            root["Schedulers"] = schedulers;
        }

        // A null default removes the key, so the file never pins a value the
        // administrator did not actually set.
        schedulers[DefaultIntervalProperty] = intervals.DefaultInterval is { } defaultInterval
            ? JsonValue.Create(Format(defaultInterval))
            : null;

        JsonObject intervalsObject = [];

        foreach ((string name, TimeSpan interval) in intervals.Intervals.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
            intervalsObject[name] = JsonValue.Create(Format(interval));

        schedulers[IntervalsProperty] = intervalsObject;

        string temporaryPath = path + ".tmp";

        File.WriteAllText(temporaryPath, root.ToJsonString(WriteOptions));

        // Never promote what cannot be read back.
        using (FileStream check = File.OpenRead(temporaryPath))
            JsonDocument.Parse(check).Dispose();

        // Replace with a backup, never a delete-then-move: no moment in which
        // the settings file is missing. The backup is the previous state for
        // troubleshooting; nothing cleans it up automatically.
        File.Replace(temporaryPath, path, destinationBackupFileName: path + ".bak");
    }

    // Hands the new intervals to the options the running schedulers use,
    // when the host supplied them.
    private bool ApplyToRunningSchedulers(SchedulerIntervalSet intervals)
    {
        if (_liveOptions is null)
            return false;

        _liveOptions.Intervals = new Dictionary<string, TimeSpan>(intervals.Intervals, StringComparer.OrdinalIgnoreCase);
        _liveOptions.DefaultInterval = intervals.DefaultInterval;

        return true;
    }

    // The content root comes first; the application base directory is the
    // fallback.
    private string? ResolveSettingsPath() =>
        new[]
            {
                Path.Combine(_environment.ContentRootPath, FileName),
                Path.Combine(AppContext.BaseDirectory, FileName),
            }
            .FirstOrDefault(File.Exists);

    private static string Format(TimeSpan interval) => SchedulerIntervalListBuilder.Format(interval);
}

/// <summary>The outcome of saving the intervals, in a form the view can show
/// without re-deriving anything: the concrete path is known here and nowhere
/// in the UI.</summary>
public sealed class SchedulerIntervalWriteResult
{
    private SchedulerIntervalWriteResult(bool isSuccess, string? path, bool appliedWithoutRestart, string? errorMessage)
    {
        IsSuccess = isSuccess;
        Path      = path;
        AppliedWithoutRestart = appliedWithoutRestart;
        ErrorMessage = errorMessage;
    }

    public bool   IsSuccess  { get; }
    public string? Path      { get; }

    /// <summary>True when the options of the running schedulers were updated in
    /// place, so no restart is needed.</summary>
    public bool AppliedWithoutRestart { get; }
    public string? ErrorMessage { get; }

    public static SchedulerIntervalWriteResult Succeeded(string path, bool appliedWithoutRestart) =>
        new(true, path, appliedWithoutRestart, null);

    public static SchedulerIntervalWriteResult Failed(string errorMessage) =>
        new(false, null, false, errorMessage);
}
