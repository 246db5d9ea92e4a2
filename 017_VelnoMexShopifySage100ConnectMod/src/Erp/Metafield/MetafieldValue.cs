namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

/// <summary>
/// A Metafield entry — the address (<see cref="Namespace"/> + <see cref="Key"/>) plus
/// the <see cref="Type"/> qualifier and string-encoded <see cref="Value"/>.
/// </summary>
/// <param name="Namespace">The metafield namespace. See
/// <see cref="MetafieldAddress.Namespace"/>.</param>
/// <param name="Key">The metafield key. See <see cref="MetafieldAddress.Key"/>.</param>
/// <param name="Type">Type qualifier of the value, as a string.</param>
/// <param name="Value">The metafield value, encoded as a string.</param>
public sealed record MetafieldValue(string Namespace, string Key, string Type, string Value);
