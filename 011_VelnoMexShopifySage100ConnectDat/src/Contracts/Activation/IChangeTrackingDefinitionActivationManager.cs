/*
 * Read-only view of the change tracking definitions that exposes only the list of all of them.
 */
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;

public interface IChangeTrackingDefinitionActivationManager
{
    Task<IList<ChangeTrackingDefinition>> GetChangeTrackingDefinitionsAsync();
}
