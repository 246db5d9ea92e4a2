/*
 * Stores a record key as name/value pairs, sorted and looked up ignoring case, and converts it to
 * and from a URL-encoded query string. Equality and ToString both use that sorted encoded text.
 * Typed reads convert the stored values, which are strings when the key was parsed from text.
 */
using System.Web;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

/// <summary>
/// Represents a resource's primary key which is a dictionary of
/// properties names and values.
/// </summary>
public abstract class PrimaryKey : SortedDictionary<string, object>
{
    /// <summary>
    /// Every constructor ends here, so keys always use the case-blind comparer for lookup, sorting
    /// and duplicate detection.
    /// </summary>
    protected PrimaryKey() : base(StringComparer.OrdinalIgnoreCase)
    {
    }
    /// <summary>
    /// Parses text such as "CustNo=01&amp;Div=A" into a dictionary, then copies it in through the
    /// dictionary constructor.
    /// </summary>
    protected PrimaryKey(string stringValues) : this(FromString(stringValues))
    {
    }

    protected PrimaryKey(IDictionary<string, object> keyDictionary) : this()
    {
        foreach (var (k,v) in keyDictionary)
        {
            // Add throws on names that are equal ignoring case, such as "id" and "ID".
            Add(k, v);
        }
    }

    /// <summary>
    /// Returns a string representation of the primary key.
    /// </summary>
    /// <returns>String representation of the primary key</returns>
    public override string ToString() => ResolveKeyString(this);

    /// <summary>
    /// Returns whether any primary key properties are defined.
    /// </summary>
    public bool IsEmpty => Count == 0;

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Keys of different subclasses never compare equal, even when their pairs are identical.
        return obj.GetType() == this.GetType() && Equals((PrimaryKey)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(GetType(), StringComparer.OrdinalIgnoreCase.GetHashCode(ResolveKeyString(this)));
    }

    /// <summary>
    /// Compares whether the PrimaryKey contains the exact same key names.
    /// </summary>
    /// <param name="keyNames"></param>
    /// <returns></returns>
    public bool KeysMatch(string[] keyNames)
    {
        // Names repeated in another case fail even when the counts match: ["A","a"] against keys a
        // and b leaves b unmatched.
        if (Keys.Count != keyNames.Length)
                return false;

        var otherKeyNames = new HashSet<string>(keyNames, StringComparer.OrdinalIgnoreCase);
        return Keys.All(key => otherKeyNames.Contains(key));
    }

    /// <summary>
    /// Returns a list of key names only.
    /// </summary>
    /// <returns></returns>
    public HashSet<string> GetKeyNames()
    {
        return Keys.ToHashSet(StringComparer.OrdinalIgnoreCase);
    }


    public Dictionary<string, object> GetSqlParameters()
    {
        return this.ToDictionary(k => k.Key, v => v.Value);
    }

    /// <summary>
    /// Converts a string of URL encoded key value pairs into a dictionary
    /// </summary>
    /// <param name="primaryKeyValues"></param>
    /// <returns></returns>
    private static Dictionary<string, object> FromString(string primaryKeyValues)
    {
        var collection = HttpUtility.ParseQueryString(primaryKeyValues);
        var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
         foreach (string key in collection.Keys)
        {

            var val = collection.Get(key) ?? "";
            dict.Add(key, val);
        }

        return dict;
    }

    private bool Equals(PrimaryKey other)
    {
        var left = ResolveKeyString(this);
        var right = ResolveKeyString(other);

        // Values are compared as text, ignoring case, so int 5 equals string "5" and "abc" equals
        // "ABC".
        return left.Equals(right, StringComparison.OrdinalIgnoreCase);
    }

    private static string ResolveKeyString(PrimaryKey primaryKey)
    {
        var collection = HttpUtility.ParseQueryString("");
        // Pairs are ordered and URL-encoded, so {B=2, a="x y"} becomes "a=x+y&B=2".
        foreach (var (key, val) in primaryKey.OrderBy(x => x.Key))
        {
            collection.Add(key, val?.ToString());
        }

        return collection.ToString();
    }


    public bool TryGetValue<TValue>(string key, out TValue? value)
    {
        value = default;

        if (!base.TryGetValue(key, out var objectValue))
            return false;

        if (objectValue is TValue typedValue)
        {
            value = typedValue;
            return true;
        }

        // Handle conversions (e.g. string → int, long → int)
        try
        {
            // Falls back to Convert.ChangeType, so a parsed "42" reads as int 42; format, cast or
            // overflow failures return false and leave value at its default.
            value = (TValue)Convert.ChangeType(objectValue, typeof(TValue));

            return true;
        }
        catch
        {
            return false;
        }
    }
}
