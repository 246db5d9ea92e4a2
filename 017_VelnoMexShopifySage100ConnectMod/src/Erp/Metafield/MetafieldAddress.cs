namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

/// <summary>
/// Identifies a Metafield by its <see cref="Namespace"/> and <see cref="Key"/>.
/// </summary>
/// <param name="Namespace">The metafield namespace.</param>
/// <param name="Key">The metafield key.</param>
public sealed record MetafieldAddress(string Namespace, string Key);
