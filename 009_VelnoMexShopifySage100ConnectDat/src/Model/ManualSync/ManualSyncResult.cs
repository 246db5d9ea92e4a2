/*
 * Reports how a manual sync request ended. The private constructor leaves the static factories as
 * the only way to build one, and IsSuccess is true only for the Scheduled outcome.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
public sealed class ManualSyncResult
{
    public ManualSyncOutcome Outcome { get; }
    public int AffectedRows { get; }
    public string? ErrorMessage { get; }

    /// <summary>True only for `Scheduled`.</summary>
    public bool IsSuccess => Outcome == ManualSyncOutcome.Scheduled;

    private ManualSyncResult(ManualSyncOutcome outcome, int affectedRows, string? errorMessage)
    {
        Outcome = outcome;
        AffectedRows = affectedRows;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Defaults to one affected row, and a caller can pass a different count.
    /// </summary>
    public static ManualSyncResult Scheduled(int affectedRows = 1) =>
        new(ManualSyncOutcome.Scheduled, affectedRows, null);

    /// <summary>
    /// Every factory except Scheduled reports zero affected rows.
    /// </summary>
    public static ManualSyncResult UnknownModel() =>
        new(ManualSyncOutcome.UnknownModel, 0, null);

    public static ManualSyncResult AlreadyRunning() =>
        new(ManualSyncOutcome.AlreadyRunning, 0, null);

    public static ManualSyncResult NotApplicable() =>
        new(ManualSyncOutcome.NotApplicable, 0, null);

    /// <summary>
    /// Failed is the only outcome that carries an error message. All the others leave it null.
    /// </summary>
    public static ManualSyncResult Failed(string errorMessage) =>
        new(ManualSyncOutcome.Failed, 0, errorMessage);

    public static ManualSyncResult ViewMissing() =>
        new(ManualSyncOutcome.ViewMissing, 0, null);
    /// <summary>
    /// Like the other non-scheduled outcomes, NothingToDo carries no row count and no message.
    /// </summary>
    public static ManualSyncResult NothingToDo() =>
        new(ManualSyncOutcome.NothingToDo, 0, null);

    /// <summary>No record exists for the requested key — there is nothing to push.</summary>
    public static ManualSyncResult RecordNotFound() =>
        new(ManualSyncOutcome.RecordNotFound, 0, null);

    /// <summary>A request to push this key is already queued.</summary>
    public static ManualSyncResult AlreadyQueued() =>
        new(ManualSyncOutcome.AlreadyQueued, 0, null);
}
