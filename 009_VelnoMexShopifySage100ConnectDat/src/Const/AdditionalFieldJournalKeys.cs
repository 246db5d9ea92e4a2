using System.Security.Cryptography;
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// <summary>
/// Single source of truth for the additional field journal key shape. Keys are
/// composed via these helpers so the format cannot drift, and a long source field
/// name still fits the column by collapsing into a short checksum suffix
/// (shortening - an exception to the otherwise lossless principle).
/// </summary>
public static class AdditionalFieldJournalKeys
{
    public const string ModelName = "OrderAdditionalFieldMapping";

    public const string ArrivalPrefix = "Ankunft";

    public const string Separator = "|";

    public const int MaxKeyLength = 200;
    public const int ChecksumLength = 16;
    public const int KeptLengthOfLongKey = MaxKeyLength - ChecksumLength - 1; // account for @"#"

    public static string ForMapping(string targetModel, string sourceKind, string sourceField, string userField)
        => FitToColumn(string.Join(Separator, [ targetModel, sourceKind, sourceField, userField ]));

    public static string ForArrival(string sourceKind, string metafieldKey)
        => FitToColumn(string.Join(Separator, [ ArrivalPrefix, sourceKind, metafieldKey ]));

    private static string FitToColumn(string key)
    {
        if (key.Length <= MaxKeyLength)
        {
            return key;
        }

        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).Substring(0, ChecksumLength);

        return key.Substring(0, KeptLengthOfLongKey) + "#" + hash;
    }
}
