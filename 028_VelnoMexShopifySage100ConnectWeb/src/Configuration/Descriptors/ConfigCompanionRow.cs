using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// One entered row of a configuration companion table. <see cref="Values"/> holds the typed column values
/// keyed by column name; <see cref="Error"/> is set when a column value did not parse against its declared type.
/// </summary>
/// <param name="Values">
/// Typed column values keyed by column name &#8212; <c>object</c> instances of the declared definition
/// type (<c>string</c>, <c>int</c>, <c>long</c>, <c>bool</c>, or a <c>DateTime</c> variant).
/// </param>
/// <param name="Error">
/// The ready-to-display per-row error, or <c>null</c> when every column parsed.
/// </param>
public readonly record struct ConfigCompanionRow(IReadOnlyDictionary<string, object> Values, string? Error);
