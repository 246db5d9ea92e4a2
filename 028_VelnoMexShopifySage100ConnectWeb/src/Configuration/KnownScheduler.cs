namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// One scheduler entry: a (Name, Caption) pair.
/// </summary>
public sealed record KnownScheduler(string Name, string Caption);
