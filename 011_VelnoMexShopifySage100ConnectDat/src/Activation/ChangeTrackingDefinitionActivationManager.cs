using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Activation;

/// <summary>
/// Reads the change tracking definitions whose setup state the validator checks.
/// </summary>
internal class ChangeTrackingDefinitionActivationManager(IDatabaseContext databaseContext)
    : ChangeTrackingDefinitionManager(databaseContext), IChangeTrackingDefinitionActivationManager;
