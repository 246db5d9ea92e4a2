using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Hash of the market and catalog fields this integration owns.
///
///   Only ever compared against a hash computed here, never against anything Shopify
///   returns, so the byte representation only has to be stable between runs.
/// </summary>
internal static class ManagedFieldHash
{
  private const char PartSeparator = '\u001F';

  public static string ForMarket(IMarket market, IReadOnlyCollection<string> normalizedCountryCodes)
  {
    return Compute(
      market.Name,
      market.Handle,
      string.Join(',', normalizedCountryCodes),
      market.Enabled ? "1" : "0");
  }

  public static string ForCatalog(ICatalog catalog)
  {
    return Compute(
      catalog.Title,
      catalog.Enabled ? "1" : "0",
      catalog.MarketId?.ToString(System.Globalization.CultureInfo.InvariantCulture));
  }

  /// <summary>
  ///   Country codes in a canonical order, so a different order alone does not change the hash.
  /// </summary>
  public static string[] ParseCountryCodes(string? commaSeparated)
  {
    if (string.IsNullOrWhiteSpace(commaSeparated))
    {
      return [];
    }

    return commaSeparated
      .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
      .Select(code => code.ToUpperInvariant())
      .Distinct()
      .OrderBy(code => code, StringComparer.Ordinal)
      .ToArray();
  }

  private static string Compute(params string?[] parts)
  {
    var joined = string.Join(PartSeparator, parts.Select(part => part ?? string.Empty));

    return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(joined)));
  }
}
