namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// Defines which generated actions are allowed for a table.
/// </summary>
[Flags]
public enum ConfigTableCapabilities
{
    /// <summary>No generated writes are allowed.</summary>
    None = 0,

    /// <summary>Generated tables allow creating rows.</summary>
    Create = 1,

    /// <summary>Generated tables allow editing rows.</summary>
    Update = 2,

    /// <summary>Generated tables allow deleting rows.</summary>
    Delete = 4,

    /// <summary>Generated tables allow create, edit and delete.</summary>
    All = Create | Update | Delete
}
