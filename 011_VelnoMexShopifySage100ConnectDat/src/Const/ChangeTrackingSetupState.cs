namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Const;

/// <summary>
/// Setup state of a change tracking definition, stored as smallint in SC_ChangeTrackingDefinition.
/// </summary>
public enum ChangeTrackingSetupState
{
    Pending = 0,
    InProgress = 1,
    Finished = 2
}
