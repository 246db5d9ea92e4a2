/*
 * Contract for keeping per-model change tracking definitions, each keyed by model name and tied to
 * a root model. Setup state and root model are changed through separate update calls, so a caller
 * picks which part of a definition it writes.
 */
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;

public interface IChangeTrackingDefinitionManager
{
    Task<bool> ChangeTrackingDefinitionExistsAsync(string modelName);

    Task InsertChangeTrackingDefinitionAsync(string modelName, string rootModelName);

    Task<ChangeTrackingDefinition?> GetChangeTrackingDefinitionAsync(string modelName);

    Task<IList<ChangeTrackingDefinition>> GetChangeTrackingDefinitionsAsync();

    Task UpdateChangeTrackingDefinitionSetupStateAsync(ChangeTrackingDefinition changeTrackingDefinition);

    Task UpdateChangeTrackingDefinitionRootModelAsync(ChangeTrackingDefinition changeTrackingDefinition);

    Task DeleteChangeTrackingDefinitionAsync(string modelName);
}
