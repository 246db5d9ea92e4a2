using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.WebUser;

/// <summary>Parameters for the index page.</summary>
public sealed class WebUserListViewModel
{
    public required ConfigTableDescriptor Descriptor { get; init; }

    public required IReadOnlyList<Data.Context.Sdk.Model.Security.WebUser> Users { get; init; }

    /// <summary>False when populating the list failed; error is shown in layout.</summary>
    public bool DatabaseReachable { get; init; } = true;
}
