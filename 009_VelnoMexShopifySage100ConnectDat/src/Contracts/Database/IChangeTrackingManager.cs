using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;

/// <summary>
/// Manages change tracking for database objects.
/// </summary>
public interface IChangeTrackingManager
{
    /// <summary>
    /// Gets all change tracking records.
    /// </summary>
    Task<List<ChangeTracking>> GetChangeTrackingsAsync();

    /// <summary>
    /// Updates the processing state of a change tracking record.
    /// </summary>
    Task UpdateChangeTrackingProcessingStateAsync(
        ChangeTracking changeTracking,
        ConnectivityProcessingState changeTrackingProcessingState,
        string? description = null);

    /// <summary>
    /// Checks if change tracking exists for a model.
    /// </summary>
    Task<bool> ChangeTrackingExistsAsync(string modelName);

    /// <summary>
    /// Inserts a new change tracking record.
    /// </summary>
    Task InsertChangeTrackingAsync(string modelName);

    /// <summary>Updates target change tracking version.</summary>
    Task UpdateTargetChangeTrackingVersionAsync(ChangeTracking changeTracking, long targetChangeTrackingVersion);

    /// <summary>Updates last change tracking version.</summary>
    Task UpdateLastChangeTrackingVersionAsync(ChangeTracking changeTracking, long lastChangeTrackingVersion);

    /// <summary>Updates last detected change timestamp.</summary>
    Task UpdateLastDetectedChangeAsync(ChangeTracking changeTracking, DateTime lastDetectedChange);

    /// <summary>Gets change tracking for a model.</summary>
    Task<ChangeTracking?> GetChangeTrackingAsync(string lookupModelName);
}
